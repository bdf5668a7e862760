/*
 * Observable state for one mask image series: a check flag that starts true, and two blinking
 * flags.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FellowOakDicom.Imaging;

namespace Rentenia.Models;

public class MaskImageData : ObservableObject
{
    private bool _checked = true;

    public bool IsChecked
    {
        get => _checked;
        set => SetProperty(ref _checked, value);
    }

    /// <summary>
    /// Starts as an empty Dicom3DImageSeries, so it is never null unless set to null; replacing it
    /// raises no change notification.
    /// </summary>
    public IImageSeries MaskImageSeries { get; set; } = new Dicom3DImageSeries();

    private bool _isBlinking;

    public bool IsBlinking
    {
        get => _isBlinking;
        set => SetProperty(ref _isBlinking, value);
    }

    private bool _otherIsBlinking;

    public bool OtherIsBlinking
    {
        get => _otherIsBlinking;
        set => SetProperty(ref _otherIsBlinking, value);
    }
}
