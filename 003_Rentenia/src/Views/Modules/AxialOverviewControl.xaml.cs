using Rentenia.ViewModels;
using Rentenia.ViewModels.Dicom;
using Rentenia.Views.Models;
using Rentenia.Views.Shapes;
using Rentenia.Views.Shapes.Base;
using System.Windows;

namespace Rentenia.Views.Modules
{
    /// Interaction logic for AxialOverviewControl.xaml
    public partial class AxialOverviewControl
    {
        /// <summary>
        /// Only loads the XAML; no logic lives in code-behind.
        /// </summary>
        public AxialOverviewControl()
        {
            InitializeComponent();
        }
    }
}
