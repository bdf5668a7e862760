/*
 * Code-behind for a user control whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Astroke.Views.Controls
{
    public partial class AspectsScoreRoiSummaryControl : UserControl
    {
        public AspectsScoreRoiSummaryControl()
        {
            InitializeComponent();
        }
    }
}
