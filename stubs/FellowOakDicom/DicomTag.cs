// Stand-in for fo-dicom, written for this project: only the members the project calls.
namespace FellowOakDicom;

/// <summary>
/// A data element tag (group, element), with the tags this project and the stand-in's decoder read.
/// </summary>
public sealed class DicomTag : IEquatable<DicomTag>
{
    public static readonly DicomTag TransferSyntaxUID = new(0x0002, 0x0010);
    public static readonly DicomTag SamplesPerPixel = new(0x0028, 0x0002);
    public static readonly DicomTag PhotometricInterpretation = new(0x0028, 0x0004);
    public static readonly DicomTag PlanarConfiguration = new(0x0028, 0x0006);
    public static readonly DicomTag NumberOfFrames = new(0x0028, 0x0008);
    public static readonly DicomTag Rows = new(0x0028, 0x0010);
    public static readonly DicomTag Columns = new(0x0028, 0x0011);
    public static readonly DicomTag BitsAllocated = new(0x0028, 0x0100);
    public static readonly DicomTag BitsStored = new(0x0028, 0x0101);
    public static readonly DicomTag PixelRepresentation = new(0x0028, 0x0103);
    public static readonly DicomTag WindowCenter = new(0x0028, 0x1050);
    public static readonly DicomTag WindowWidth = new(0x0028, 0x1051);
    public static readonly DicomTag RescaleIntercept = new(0x0028, 0x1052);
    public static readonly DicomTag RescaleSlope = new(0x0028, 0x1053);
    public static readonly DicomTag PixelData = new(0x7FE0, 0x0010);

    public DicomTag(ushort group, ushort element)
    {
        Group = group;
        Element = element;
    }

    public ushort Group { get; }
    public ushort Element { get; }

    public bool Equals(DicomTag? other) => other is not null && other.Group == Group && other.Element == Element;
    public override bool Equals(object? obj) => Equals(obj as DicomTag);
    public override int GetHashCode() => (Group << 16) | Element;
    public override string ToString() => $"({Group:X4},{Element:X4})";

    /// <summary>
    /// The value representation of the tags read here, needed to read implicit VR files; null for others.
    /// </summary>
    internal static string? KnownVr(ushort group, ushort element) => ((uint)group << 16 | element) switch
    {
        0x00020010 => "UI",
        0x00280002 or 0x00280006 or 0x00280010 or 0x00280011 or 0x00280100 or 0x00280101 or 0x00280102 or 0x00280103 => "US",
        0x00280004 => "CS",
        0x00280008 => "IS",
        0x00281050 or 0x00281051 or 0x00281052 or 0x00281053 => "DS",
        0x7FE00010 => "OW",
        _ => null,
    };
}
