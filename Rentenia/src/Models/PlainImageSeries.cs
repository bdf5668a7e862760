using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Utility;
using Rentenia.ViewModels.Utility;

namespace Rentenia.Models;

/// <summary>
/// A folder of plain images (PNG and the like), one slice per file in file-name order; before
/// LoadData it is an empty series. Plain images carry no window level, so contrast is fixed.
/// </summary>
internal class PlainImageSeries : ObservableObject, IImageSeries
{
    private List<BitmapImage> _images = [];
    private int _currentImageIndex;

    private ImageSource? _currentBitmapImage;

    public ImageSource? CurrentBitmapImage
    {
        get => _currentBitmapImage;
        private set => SetProperty(ref _currentBitmapImage, value);
    }

    public double WindowCenterModifier { get; set; } = 1;
    public double WindowWidthModifier { get; set; } = 1;
    public bool WindowCenterModifiable => false;

    public bool IsMask { get; set; }

    private bool _showBoundary = true;

    public bool ShowBoundary
    {
        get => _showBoundary;
        set
        {
            _showBoundary = value;
            SetImageIndex(_currentImageIndex);
        }
    }

    public int? MaskJumpToIndex => null;

    public int Count => _images.Count;

    public void SetImageIndex(int n)
    {
        // Out-of-range indices and calls before LoadData are ignored.
        if (n < 0 || n >= Count)
            return;
        _currentImageIndex = n;
        CurrentBitmapImage = IsMask ? RenteniaUtility.CreateTransparency(_images[n], ShowBoundary) : _images[n];
    }

    public async Task LoadData(string loadPath)
    {
        var images = new List<BitmapImage>();
        // Decoded at full size, unlike the mosaics, so slices keep their own resolution.
        foreach (var file in RenteniaUtility.ReadFilesFromDir(loadPath))
            images.Add(await ViewModelUtility.LoadBitmapAsync(file));
        _images = images;
    }

    public void Dispose()
    {
        _images = [];
        CurrentBitmapImage = null;
    }
}
