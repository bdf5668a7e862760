/*
 * Loads a multi-frame DICOM file and exposes one frame at a time as a frozen WPF image for
 * binding. LoadData must run before SetImageIndex does anything. LoadData stores the dataset's
 * window center and width, and SetImageIndex scales them by the two modifiers before each render.
 * For masks, frames also pass through a transparency step. A background scan sets MaskJumpToIndex
 * to the frame with the most nonzero pixel bytes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using FellowOakDicom;
using FellowOakDicom.Imaging;
using Microsoft.Extensions.Logging;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;

namespace Rentenia.Models;

internal class Dicom3DImageSeries : ObservableObject, IImageSeries, IDisposable
{
    private DicomImage? _dicomImage;

    private ImageSource? _currentBitmapImage;

    public ImageSource? CurrentBitmapImage
    {
        get => _currentBitmapImage;
        private set => SetProperty(ref _currentBitmapImage, value);
    }

    /// <summary>
    /// True only when frames are loaded and both stored defaults are positive; a missing tag leaves
    /// its default at 0.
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
            // Re-renders the current frame so the boundary change shows at once; this does nothing
            // until an image is loaded.
            SetImageIndex(_currentImageIndex);
        }
    }

    private int? _maskJumpToIndex;

    public int? MaskJumpToIndex
    {
        get => _maskJumpToIndex;
        private set => SetProperty(ref _maskJumpToIndex, value);
    }

    /// <summary>
    /// Zero before LoadData, so every index check in SetImageIndex fails until then.
    /// </summary>
    public int Count => _dicomImage?.NumberOfFrames ?? 0;

    private int _currentImageIndex;

    // These two will change the property value every time an image is set and will also be accessed when modified, so store the default values
    private int _defaultWindowCenter;
    private int _defaultWindowWidth;

    [SuppressMessage("ReSharper", "NonAtomicCompoundOperator")]
    public void SetImageIndex(int n)
    {
        if (_dicomImage is null || n < 0 || n >= Count)
            return;
        _currentImageIndex = n;

        // With either default at 0, the image keeps the window it renders with by itself. Width is
        // clamped to at least 1: a default of 400 with modifier 0 gives 0, which is raised to 1.
        if (_defaultWindowCenter != 0 && _defaultWindowWidth != 0)
        {
            _dicomImage.WindowCenter = _defaultWindowCenter * WindowCenterModifier;
            _dicomImage.WindowWidth = Math.Max(_defaultWindowWidth * WindowWidthModifier, 1);
        }

        BitmapImage frame = _dicomImage.RenderImage(n).AsClonedBitmap().ToBitmapImage();
        // Freezing makes the bitmap usable from threads other than the one that created it.
        frame.Freeze();

        if (!IsMask)
        {
            CurrentBitmapImage = frame;
            return;
        }

        CurrentBitmapImage = RenteniaUtility.CreateTransparency(frame, ShowBoundary);
    }

    public async Task LoadData(string loadPath)
    {
        DicomFile dicomFile = await DicomFile.OpenAsync(loadPath);
        _dicomImage = new DicomImage(dicomFile.Dataset);
        // A missing tag falls back to 0, which turns off windowing in SetImageIndex.
        _defaultWindowCenter = dicomFile.Dataset.GetSingleValueOrDefault(DicomTag.WindowCenter, default(int?)) ?? 0;
        _defaultWindowWidth = dicomFile.Dataset.GetSingleValueOrDefault(DicomTag.WindowWidth, default(int?)) ?? 0;

        // The scan runs in the background; when it fails, the failure is logged and the jump index
        // stays unset.
        if (IsMask)
            Task.Run(() => UpdateMaskJumpToIndex(dicomFile.Dataset)).ContinueWith(scan =>
                ServiceProviderFactory.GetOrCreate<ILogger>().LogError(scan.Exception, "Error scanning mask {path}", loadPath),
                TaskContinuationOptions.OnlyOnFaulted);
    }

    private void UpdateMaskJumpToIndex(DicomDataset dataset)
    {
        if (_dicomImage is null)
            return;
        // The scan renders its own image of the file, since SetImageIndex changes the window of
        // _dicomImage on the UI thread meanwhile.
        var scanImage = new DicomImage(dataset);
        // One count per frame, filled in parallel; each iteration writes only its own slot.
        int[] whiteCount = new int[Count];

        Parallel.For(0, Count, i =>
        {
            BitmapImage frame = scanImage.RenderImage(i).AsClonedBitmap().ToBitmapImage();
            frame.Freeze();
            
            const int bytesPerPixel = 4;  // bgra = 4
            // Rounds bits up to whole bytes per pixel: 32 bits gives (32+7)/8 = 4 bytes, times the
            // width.
            int bytesPerLine = (frame.Format.BitsPerPixel + 7) / 8 * frame.PixelWidth;
            byte[] pixelData = new byte[bytesPerLine * frame.PixelHeight];
            int linePixels = pixelData.Length / bytesPerPixel;
            frame.CopyPixels(pixelData, bytesPerLine, 0);

            // Counts nonzero bytes, then subtracts one per pixel, which cancels the alpha byte
            // when every pixel is opaque. A 2x2 all-black opaque frame has 16 bytes, 4 of them
            // nonzero alpha, so the count is 4 − 4 = 0.
            whiteCount[i] = pixelData.Count(b => b > 0) - linePixels;
        });

        int maxWhite = whiteCount.Max();
        // Array.IndexOf picks the first frame holding the maximum; if no frame has any counted
        // bytes, the index is null.
        MaskJumpToIndex = maxWhite == 0 ? null : Array.IndexOf(whiteCount, maxWhite);
    }

    public void Dispose()
    {
        // Clearing the image raises a change notification so bound views drop the last frame.
        CurrentBitmapImage = null;
        _dicomImage = null;
    }
}
