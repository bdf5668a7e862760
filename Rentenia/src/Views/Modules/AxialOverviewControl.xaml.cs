/*
 * Code-behind for the axial overview control; it only builds its XAML content.
 */
using Rentenia.ViewModels;
using System.Windows;

namespace Rentenia.Views.Modules
{
    /// Interaction logic for AxialOverviewControl.xaml
    public partial class AxialOverviewControl
    {
        public AxialOverviewControl()
        {
            InitializeComponent();
        }
    }
}
