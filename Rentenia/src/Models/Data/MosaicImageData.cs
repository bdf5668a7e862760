using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Rentenia.Models.Data;

/// <summary>
/// One mosaic image of the result with the entry of additionalInfo.MosaicImageInfoList it came from.
/// </summary>
public class MosaicImageData(BitmapImage image, string displayName, MosaicImageInfo info) : ObservableObject
{
    private string _displayName = displayName;

    public ImageSource Image { get; } = image;

    public string DisplayName
    {
        get => _displayName;
        set => SetProperty(ref _displayName, value);
    }

    public MosaicImageInfo MosaicImageInfo { get; } = info;

    /// <summary>
    /// Images with a value range are parameter maps and show the colour bar; the others show the
    /// ROI legend.
    /// </summary>
    public bool UseColorBar => MosaicImageInfo.Range != null;
}
