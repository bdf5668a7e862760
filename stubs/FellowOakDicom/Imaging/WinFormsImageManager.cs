// Stand-in for fo-dicom, written for this project: only the members the project calls.
namespace FellowOakDicom.Imaging;

/// <summary>
/// The image manager the setup selects: rendered frames come out as System.Drawing bitmaps
/// (<see cref="IImage.AsClonedBitmap"/>). The stand-in needs no state for that.
/// </summary>
public class WinFormsImageManager
{
}
