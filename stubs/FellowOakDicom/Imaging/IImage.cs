// Stand-in for fo-dicom, written for this project: only the members the project calls.
using System.Drawing;

namespace FellowOakDicom.Imaging;

/// <summary>
/// A rendered frame.
/// </summary>
public interface IImage
{
    /// <summary>
    /// A new 32 bpp ARGB bitmap of the frame; the caller owns it. System.Drawing runs on Windows only.
    /// </summary>
    Bitmap AsClonedBitmap();
}
