/*
 * Code-behind for the ratio summary control; it only builds its XAML content.
 */
using System.Windows.Controls;

namespace Rentenia.Views.components
{
    /// Interaction logic for RatioSummaryControl.xaml
    public partial class RatioSummaryControl : UserControl
    {
        public RatioSummaryControl()
        {
            InitializeComponent();
        }
    }
}
