// Stand-in for fo-dicom, written for this project: only the members the project calls.
namespace FellowOakDicom.Imaging;

/// <summary>
/// Renders the frames of a dataset with native pixel data. The pixel data is checked on construction;
/// unsupported formats throw <see cref="InvalidDataException"/>.
/// </summary>
public class DicomImage
{
    private readonly PixelFrames _pixels;

    public DicomImage(DicomDataset dataset)
    {
        _pixels = PixelFrames.From(dataset);
        double? center = dataset.GetSingleValueOrDefault<double?>(DicomTag.WindowCenter, null);
        double? width = dataset.GetSingleValueOrDefault<double?>(DicomTag.WindowWidth, null);
        if (center is not null && width is > 0)
        {
            WindowCenter = center.Value;
            WindowWidth = width.Value;
        }
        else
        {
            // Without a window in the file, the window spans the value range: the lowest value is black,
            // the highest white.
            (double min, double max) = FrameRenderer.ValueRange(_pixels);
            WindowCenter = (min + max + 1) / 2;
            WindowWidth = max - min + 1;
        }
    }

    public int NumberOfFrames => _pixels.Frames;

    public double WindowCenter { get; set; }

    /// <summary>
    /// Widths below 1 render as 1.
    /// </summary>
    public double WindowWidth { get; set; }

    /// <summary>
    /// Renders <paramref name="frame"/> (0-based) with the current window. Safe to call from several threads.
    /// </summary>
    public IImage RenderImage(int frame)
    {
        if (frame < 0 || frame >= NumberOfFrames)
            throw new ArgumentOutOfRangeException(nameof(frame), frame, $"The image has {NumberOfFrames} frame(s).");
        byte[] bgra = FrameRenderer.RenderBgra(_pixels, frame, WindowCenter, WindowWidth);
        return new BgraImage(_pixels.Columns, _pixels.Rows, bgra);
    }
}
