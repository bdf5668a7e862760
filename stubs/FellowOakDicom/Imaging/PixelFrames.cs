// Stand-in for fo-dicom, written for this project: only the members the project calls.
namespace FellowOakDicom.Imaging;

/// <summary>
/// The native (uncompressed) pixel data of a dataset with the attributes needed to decode it, checked on
/// creation: 8- or 16-bit MONOCHROME1/MONOCHROME2, or 8-bit RGB.
/// </summary>
internal sealed class PixelFrames
{
    private PixelFrames(DicomDataset dataset)
    {
        Rows = dataset.GetSingleValueOrDefault(DicomTag.Rows, 0);
        Columns = dataset.GetSingleValueOrDefault(DicomTag.Columns, 0);
        SamplesPerPixel = dataset.GetSingleValueOrDefault(DicomTag.SamplesPerPixel, 1);
        BitsAllocated = dataset.GetSingleValueOrDefault(DicomTag.BitsAllocated, 0);
        BitsStored = dataset.GetSingleValueOrDefault(DicomTag.BitsStored, BitsAllocated);
        Signed = dataset.GetSingleValueOrDefault(DicomTag.PixelRepresentation, 0) == 1;
        Photometric = dataset.GetSingleValueOrDefault(DicomTag.PhotometricInterpretation, "") ?? "";
        Planar = dataset.GetSingleValueOrDefault(DicomTag.PlanarConfiguration, 0) == 1;
        Frames = dataset.GetSingleValueOrDefault(DicomTag.NumberOfFrames, 1);
        Slope = dataset.GetSingleValueOrDefault(DicomTag.RescaleSlope, 1.0);
        Intercept = dataset.GetSingleValueOrDefault(DicomTag.RescaleIntercept, 0.0);
    }

    public int Rows { get; }
    public int Columns { get; }
    public int SamplesPerPixel { get; }
    public int BitsAllocated { get; }
    public int BitsStored { get; }
    public bool Signed { get; }
    public string Photometric { get; }
    public bool Planar { get; }
    public int Frames { get; }
    public double Slope { get; }
    public double Intercept { get; }
    public ReadOnlyMemory<byte> Data { get; private init; }

    public bool IsRgb => Photometric == "RGB";
    public int PixelsPerFrame => Rows * Columns;
    public int FrameBytes => PixelsPerFrame * SamplesPerPixel * (BitsAllocated / 8);

    public static PixelFrames From(DicomDataset dataset)
    {
        if (!dataset.TryGetRaw(DicomTag.PixelData, out _, out ReadOnlyMemory<byte> data) || data.IsEmpty)
            throw new InvalidDataException("The dataset has no pixel data (7FE0,0010).");

        var p = new PixelFrames(dataset) { Data = data };
        if (p.Rows <= 0 || p.Columns <= 0)
            throw new InvalidDataException($"Invalid image size {p.Columns}x{p.Rows}.");
        if (p.Frames < 1)
            throw new InvalidDataException($"Invalid number of frames {p.Frames}.");

        bool mono = p.Photometric is "MONOCHROME1" or "MONOCHROME2";
        if (mono && p.SamplesPerPixel == 1 && p.BitsAllocated is 8 or 16)
        {
            if (p.BitsStored < 1 || p.BitsStored > p.BitsAllocated)
                throw new InvalidDataException($"Invalid bits stored {p.BitsStored} for {p.BitsAllocated} bits allocated.");
        }
        else if (!(p.IsRgb && p.SamplesPerPixel == 3 && p.BitsAllocated == 8))
        {
            throw new InvalidDataException(
                $"Unsupported pixel format: {p.Photometric}, {p.SamplesPerPixel} samples, {p.BitsAllocated} bits allocated. " +
                "Only 8/16-bit MONOCHROME1/MONOCHROME2 and 8-bit RGB are rendered.");
        }

        if ((long)p.FrameBytes * p.Frames > data.Length)
            throw new InvalidDataException(
                $"The pixel data holds {data.Length} bytes, less than {p.Frames} frame(s) of {p.FrameBytes} bytes.");
        return p;
    }

    /// <summary>
    /// The stored value of pixel <paramref name="index"/> of <paramref name="frame"/> (monochrome), masked to
    /// BitsStored and sign-extended when signed.
    /// </summary>
    public int StoredValue(ReadOnlySpan<byte> frame, int index)
    {
        int raw = BitsAllocated == 8 ? frame[index] : frame[2 * index] | (frame[2 * index + 1] << 8);
        int value = raw & ((1 << BitsStored) - 1);
        if (Signed && (value & (1 << (BitsStored - 1))) != 0)
            value -= 1 << BitsStored;
        return value;
    }

    public ReadOnlySpan<byte> Frame(int frame) => Data.Span.Slice(frame * FrameBytes, FrameBytes);
}
