/*
 * Code-behind for the atlas module view; the constructor only builds the XAML-defined content.
 */
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;

namespace Rentenia.Views.Modules
{
    /// Interaction logic for AtlasModuleView.xaml
    public partial class AtlasModuleView
    {

        public AtlasModuleView()
        {
            this.InitializeComponent();
        }
    }
}
