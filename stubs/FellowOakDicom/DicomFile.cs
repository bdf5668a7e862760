// Stand-in for fo-dicom, written for this project: only the members the project calls.
namespace FellowOakDicom;

/// <summary>
/// A DICOM Part 10 file read whole into memory.
/// </summary>
public class DicomFile
{
    private DicomFile(DicomDataset dataset)
    {
        Dataset = dataset;
    }

    public DicomDataset Dataset { get; }

    /// <summary>
    /// Reads a Part 10 file in explicit or implicit VR little endian. Other files throw
    /// <see cref="DicomFileException"/>.
    /// </summary>
    public static async Task<DicomFile> OpenAsync(string path)
    {
        byte[] bytes = await File.ReadAllBytesAsync(path).ConfigureAwait(false);
        try
        {
            return new DicomFile(DicomReader.ReadPart10(bytes));
        }
        catch (DicomFileException e)
        {
            throw new DicomFileException($"{path}: {e.Message}");
        }
    }
}
