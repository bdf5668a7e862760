/*
 * Code-behind for the atlas volume module view; it only loads the XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Rentenia.Views.Modules;

public partial class AtlasVolumeModuleView : UserControl
{
    public AtlasVolumeModuleView()
    {
        InitializeComponent();
    }
}
