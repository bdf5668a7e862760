/*
 * Opens each file of a folder as a DICOM dataset and renders one slice at a time into
 * CurrentBitmapImage. LoadData keeps the datasets and the window defaults. SetImageIndex scales
 * those defaults by the modifiers, renders frame 0 and, for masks, turns the frame into an
 * overlay.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using FellowOakDicom;
using FellowOakDicom.Imaging;
using Rentenia.Utility;

namespace Rentenia.Models;

/// <summary>
/// A folder of single-frame DICOM files, one slice per file in file-name order. The window level
/// works as in Dicom3DImageSeries, from the first file's default centre and width.
/// </summary>
internal class Dicom2DImageSeries : ObservableObject, IImageSeries
{
    private List<DicomImage> _dicomImages = [];
    private int _currentImageIndex;
    private double _defaultWindowCenter;
    private double _defaultWindowWidth;

    private ImageSource? _currentBitmapImage;

    public ImageSource? CurrentBitmapImage
    {
        get => _currentBitmapImage;
        private set => SetProperty(ref _currentBitmapImage, value);
    }

    /// <summary>
    /// Files without a positive default centre and width keep their own rendering, since scaling a
    /// zero would change nothing.
    /// </summary>
    public bool WindowCenterModifiable => Count > 0 && _defaultWindowCenter > 0 && _defaultWindowWidth > 0;

    public double WindowCenterModifier { get; set; } = 1;
    public double WindowWidthModifier { get; set; } = 1;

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

    public int Count => _dicomImages.Count;

    public void SetImageIndex(int n)
    {
        if (n < 0 || n >= Count)
            return;
        _currentImageIndex = n;

        var dicomImage = _dicomImages[n];
        if (WindowCenterModifiable)
        {
            dicomImage.WindowCenter = _defaultWindowCenter * WindowCenterModifier;
            // For example, defaults of 40 and 400 with modifiers of 1.5 and 0.5 give a centre of
            // 60 and a width of 200. The floor of 1 keeps a zero modifier from producing a zero
            // width.
            dicomImage.WindowWidth = Math.Max(_defaultWindowWidth * WindowWidthModifier, 1);
        }

        BitmapImage frame = dicomImage.RenderImage(0).AsClonedBitmap().ToBitmapImage();
        CurrentBitmapImage = IsMask ? RenteniaUtility.CreateTransparency(frame, ShowBoundary) : frame;
    }

    public async Task LoadData(string loadPath)
    {
        var dicomImages = new List<DicomImage>();
        foreach (var file in RenteniaUtility.ReadFilesFromDir(loadPath))
        {
            DicomFile dicomFile = await DicomFile.OpenAsync(file);
            if (dicomImages.Count == 0)
            {
                // A missing tag reads as 0, which turns WindowCenterModifiable off for the whole
                // series.
                _defaultWindowCenter = dicomFile.Dataset.GetSingleValueOrDefault(DicomTag.WindowCenter, default(double?)) ?? 0;
                _defaultWindowWidth = dicomFile.Dataset.GetSingleValueOrDefault(DicomTag.WindowWidth, default(double?)) ?? 0;
            }
            dicomImages.Add(new DicomImage(dicomFile.Dataset));
        }
        // The list is swapped in only after every file has opened, so a failed read leaves the old
        // slices in place.
        _dicomImages = dicomImages;
    }

    public void Dispose()
    {
        _dicomImages = [];
        CurrentBitmapImage = null;
    }
}
