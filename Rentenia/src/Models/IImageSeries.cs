/*
 * Declares a disposable, indexable image series loaded from a path. It exposes the current image,
 * adjustments to window center and width, and mask options such as boundary display and a jump-to
 * index.
 */
using System.Windows.Media;

namespace Rentenia.Models;

public interface IImageSeries : IDisposable
{
    ImageSource? CurrentBitmapImage { get; }
    double WindowCenterModifier { get; set; }
    double WindowWidthModifier { get; set; }
    bool WindowCenterModifiable { get; }
    bool IsMask { set; }
    bool ShowBoundary { get; set; }
    int? MaskJumpToIndex { get; }
    int Count { get; }
    void SetImageIndex(int n);
    Task LoadData(string loadPath);
}
