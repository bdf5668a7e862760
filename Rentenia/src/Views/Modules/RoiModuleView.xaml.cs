/*
 * Code-behind for the ROI module view; it only builds its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rentenia.Views.Modules
{
    /// Interaction logic for RoiModuleView.xaml
    public partial class RoiModuleView
    {
        public RoiModuleView()
        {
            InitializeComponent();
        }
    }
}
