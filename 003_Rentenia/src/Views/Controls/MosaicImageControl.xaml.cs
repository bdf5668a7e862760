using System.Windows.Controls;

namespace Rentenia.Views.Controls;

/// <summary>
/// Interaction logic for MosaicImageControl.xaml
/// </summary>
public partial class MosaicImageControl
{
    /// <summary>
    /// Hosts an empty grid and has no behaviour of its own.
    /// </summary>
    public MosaicImageControl()
    {
        InitializeComponent();
    }
}
