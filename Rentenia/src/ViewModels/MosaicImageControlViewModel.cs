using System.Collections.ObjectModel;
using System.Windows.Media;
using Rentenia.Utility;

namespace Rentenia.ViewModels;

/// <summary>
/// A mosaic image with overlays above it: the checked ROIs' mosaic masks, or in the ROI module the
/// region's image over a background.
/// </summary>
public class MosaicImageControlViewModel : ControlViewModelBase
{
    private ImageSource? _currentMosaicImage;
    private ImageSource? _overlayImage;
    private ObservableCollection<RoiExpanderControlViewModel> _roiCollection = [];

    public MosaicImageControlViewModel()
    {
    }

    /// <summary>
    /// The module form; the paths given to LoadData are relative to resultPath.
    /// </summary>
    public MosaicImageControlViewModel(string resultPath)
    {
        ResultPath = resultPath;
    }

    public ImageSource? CurrentMosaicImage
    {
        get => _currentMosaicImage;
        set => SetProperty(ref _currentMosaicImage, value);
    }

    public ImageSource? OverlayImage
    {
        get => _overlayImage;
        private set => SetProperty(ref _overlayImage, value);
    }

    public ObservableCollection<RoiExpanderControlViewModel> RoiCollection
    {
        get => _roiCollection;
        set => SetProperty(ref _roiCollection, value);
    }

    public async Task LoadData(string mosaicRelPath)
    {
        CurrentMosaicImage = await RenteniaUtility.LoadBitmapAsync(Path.Combine(ResultPath, mosaicRelPath));
        OverlayImage = null;
    }

    /// <summary>
    /// The region's image, black where empty, drawn half transparent over the background.
    /// </summary>
    public async Task LoadData(string pngRelPath, string backgroundPngRelPath)
    {
        CurrentMosaicImage = await RenteniaUtility.LoadBitmapAsync(Path.Combine(ResultPath, backgroundPngRelPath));
        OverlayImage = RenteniaUtility.CreateTransparency(await RenteniaUtility.LoadBitmapAsync(Path.Combine(ResultPath, pngRelPath)), true);
    }

    public override void Dispose()
    {
        CurrentMosaicImage = null;
        OverlayImage = null;
        RoiCollection = [];
    }
}
