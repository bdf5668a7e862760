/*
 * Lists the three data kinds an image rotation viewer handles: 2D DICOM, 3D DICOM and plain
 * images.
 */
namespace Rentenia.ViewModels;

public enum ImageRotationViewerDataType
{
    Dicom2D,
    Dicom3D,
    PlainImage
}
