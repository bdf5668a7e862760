// Stand-in for fo-dicom, written for this project: only the members the project calls.
namespace FellowOakDicom;

/// <summary>
/// Thrown when a file is not a DICOM Part 10 file this stand-in can read.
/// </summary>
public class DicomFileException : Exception
{
    public DicomFileException(string message) : base(message)
    {
    }
}
