/*
 * Code-behind for the report module control; the constructor accepts a view model but only builds
 * the XAML-defined content.
 */
using Rentenia.ViewModels;
using System.Windows;

namespace Rentenia.Views.Controls
{
    /// Interaction logic for GenerateReportModuleControl.xaml
    public partial class GenerateReportModuleControl
    {
        public GenerateReportModuleControl(GenerateReportModuleWindowViewModel vm)
        {
            InitializeComponent();
        }
    }
}
