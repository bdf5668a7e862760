using System.Windows.Controls;

namespace Rentenia.Views.Controls;

/// <summary>
/// Interaction logic for MosaicImageControl.xaml
/// </summary>
public partial class MosaicImageControl
{
    /// <summary>
    /// Shows the mosaic with its overlays; it has no behaviour of its own.
    /// </summary>
    public MosaicImageControl()
    {
        InitializeComponent();
    }
}
