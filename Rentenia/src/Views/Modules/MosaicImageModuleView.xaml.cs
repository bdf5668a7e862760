/*
 * Code-behind for the mosaic image module view; the constructor only builds the XAML-defined
 * content.
 */
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;

namespace Rentenia.Views.Modules
{
    /// Interaction logic for MosaicImageModuleView.xaml
    public partial class MosaicImageModuleView
    {
        public MosaicImageModuleView()
        {
            this.InitializeComponent();
        }
    }
}
