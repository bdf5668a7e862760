using Rentenia.Models.Image2D;
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels;
using Rentenia.ViewModels.Dicom;
using Rentenia.Views.Interfaces;
using Rentenia.Views.Shapes;
using Rentenia.Views.Shapes.Base;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;

namespace Rentenia.Views.Modules
{
    /// Interaction logic for MosaicImageModuleView.xaml
    public partial class MosaicImageModuleView
    {
        /// <summary>
        /// Loads the XAML; the mosaic layout is driven by its data context.
        /// </summary>
        public MosaicImageModuleView()
        {
            this.InitializeComponent();
        }
    }
}
