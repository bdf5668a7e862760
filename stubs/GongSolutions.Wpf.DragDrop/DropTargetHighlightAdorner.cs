// Stand-in for the package gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop), written for this project.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop;

/// <summary>
/// Draws a translucent outline over the element it adorns.
/// </summary>
internal sealed class DropTargetHighlightAdorner : Adorner
{
    private static readonly Brush Fill = Freeze(new SolidColorBrush(Color.FromArgb(0x40, 0x1E, 0x90, 0xFF)));
    private static readonly Pen Outline = Freeze(new Pen(new SolidColorBrush(Color.FromRgb(0x1E, 0x90, 0xFF)), 1));

    public DropTargetHighlightAdorner(UIElement adornedElement) : base(adornedElement)
    {
        // The drag must keep reaching the element underneath.
        IsHitTestVisible = false;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        drawingContext.DrawRectangle(Fill, Outline, new Rect(AdornedElement.RenderSize));
    }

    private static T Freeze<T>(T freezable) where T : Freezable
    {
        freezable.Freeze();
        return freezable;
    }
}
