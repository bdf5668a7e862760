using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.ViewModels.Utility;

namespace Rentenia.ViewModels;

/// <summary>
/// One ROI of a summary group: its volume, its locations and its masks, drawn on the viewers and
/// the mosaics while checked.
/// </summary>
public class RoiExpanderControlViewModel : ObservableObject, ISelectableItem
{
    private readonly string? _maskFilePath;
    private readonly string? _mosaicMaskFilePath;
    private BitmapImage? _mosaicMask;
    private ImageSource? _mosaicMaskImage;
    private bool _isChecked = true;
    private RoiLocationDisplayMode _locationDisplayMode;
    private bool _twoColumnMode;
    private bool _unfold;
    private bool _showBoundary = true;

    public RoiExpanderControlViewModel(RoiData data, RoiGroup group)
    {
        Name = data.Name ?? string.Empty;
        Volume = data.Volume;
        Color = group.Color;
        ZIndex = group.ZIndex ?? 0;
        _maskFilePath = data.MaskFilePath;
        _mosaicMaskFilePath = data.MosaicMaskFilePath;
        Locations = new ObservableCollection<RoiLocationDataViewModel>((data.Locations ?? []).Select(location => new RoiLocationDataViewModel(location)));
    }

    public string Name { get; }

    /// <summary>
    /// Millilitres.
    /// </summary>
    public float Volume { get; }

    /// <summary>
    /// The group's colour, e.g. "#FF0000".
    /// </summary>
    public string? Color { get; }

    /// <summary>
    /// Masks with a higher ZIndex are drawn above the others.
    /// </summary>
    public int ZIndex { get; }

    public ObservableCollection<RoiLocationDataViewModel> Locations { get; }

    /// <summary>
    /// The mask on the structure's slices; an empty series when the ROI has none.
    /// </summary>
    public IImageSeries MaskImageSeries { get; } = new Dicom3DImageSeries { IsMask = true };

    /// <summary>
    /// The mask laid out as the mosaic images are, or null when the ROI has none.
    /// </summary>
    public ImageSource? MosaicMaskImage
    {
        get => _mosaicMaskImage;
        private set => SetProperty(ref _mosaicMaskImage, value);
    }

    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }

    public RoiLocationDisplayMode LocationDisplayMode
    {
        get => _locationDisplayMode;
        private set => SetProperty(ref _locationDisplayMode, value);
    }

    public bool TwoColumnMode
    {
        get => _twoColumnMode;
        private set
        {
            if (SetProperty(ref _twoColumnMode, value))
                OnPropertyChanged(nameof(LocationColumns));
        }
    }

    public int LocationColumns => TwoColumnMode ? 2 : 1;

    /// <summary>
    /// Whether the locations show their sub-locations.
    /// </summary>
    public bool Unfold
    {
        get => _unfold;
        private set => SetProperty(ref _unfold, value);
    }

    public bool ShowBoundary
    {
        get => _showBoundary;
        private set => SetProperty(ref _showBoundary, value);
    }

    /// <summary>
    /// Loads the masks the JSON names, relative to the result folder.
    /// </summary>
    public async Task LoadData(string resultPath)
    {
        if (!string.IsNullOrEmpty(_maskFilePath))
            await MaskImageSeries.LoadData(Path.Combine(resultPath, _maskFilePath));

        if (!string.IsNullOrEmpty(_mosaicMaskFilePath))
            await LoadMosaicMask(Path.Combine(resultPath, _mosaicMaskFilePath));
    }

    private async Task LoadMosaicMask(string path)
    {
        _mosaicMask = await RenteniaUtility.LoadBitmapAsync(path);
        MosaicMaskImage = RenteniaUtility.CreateTransparency(_mosaicMask, ShowBoundary);
    }

    /// <summary>
    /// Volume, then percent of the ROI, then percent of the location, then volume again.
    /// </summary>
    public void ToggleRoiLocationsDisplayMode()
    {
        LocationDisplayMode = LocationDisplayMode switch
        {
            RoiLocationDisplayMode.Volume => RoiLocationDisplayMode.RoiPercentage,
            RoiLocationDisplayMode.RoiPercentage => RoiLocationDisplayMode.RegionPercentage,
            _ => RoiLocationDisplayMode.Volume
        };
        foreach (var location in Locations)
            location.DisplayMode = LocationDisplayMode;
    }

    public void ToggleTwoColumnMode() => TwoColumnMode = !TwoColumnMode;

    public void ToggleUnfold() => Unfold = !Unfold;

    public void ToggleShowBoundary()
    {
        ShowBoundary = !ShowBoundary;
        MaskImageSeries.ShowBoundary = ShowBoundary;
        if (_mosaicMask != null)
            MosaicMaskImage = RenteniaUtility.CreateTransparency(_mosaicMask, ShowBoundary);
    }
}
