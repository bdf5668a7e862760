// Stand-in for the package gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop), written for this project.
using System.Collections;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop;

/// <summary>
/// Decides what a drag over an element may do and carries out the drop.
/// </summary>
public interface IDropTarget
{
    /// <summary>Sets <see cref="IDropInfo.Effects"/> (None refuses the drop) and the adorner.</summary>
    void DragOver(IDropInfo dropInfo);

    void Drop(IDropInfo dropInfo);
}

/// <summary>Where a drag started.</summary>
public interface IDragInfo
{
    /// <summary>The ItemsControl the item was dragged from.</summary>
    UIElement VisualSource { get; }

    /// <summary>The source's items as a collection view (its SourceCollection is the bound list).</summary>
    IEnumerable SourceCollection { get; }
}

/// <summary>The drag as seen by the element under the mouse.</summary>
public interface IDropInfo
{
    /// <summary>The dragged item.</summary>
    object Data { get; }

    IDragInfo DragInfo { get; }

    /// <summary>The ItemsControl under the mouse.</summary>
    UIElement VisualTarget { get; }

    /// <summary>The target's items as a collection view (its SourceCollection is the bound list).</summary>
    IEnumerable TargetCollection { get; }

    /// <summary>
    /// Index the item would take in the target: before the item under the mouse, after it in its
    /// lower half, or the item count below the last item.
    /// </summary>
    int InsertIndex { get; }

    DragDropEffects Effects { get; set; }

    /// <summary>Adorner type shown on the target while dragging, e.g. <see cref="DropTargetAdorners.Highlight"/>; null shows none.</summary>
    Type? DropTargetAdorner { get; set; }
}

/// <summary>Adorners a drop handler can choose.</summary>
public static class DropTargetAdorners
{
    /// <summary>Outlines the item (or the whole list) under the mouse.</summary>
    public static Type Highlight { get; } = typeof(DropTargetHighlightAdorner);
}

internal sealed record DragInfo(UIElement VisualSource, IEnumerable SourceCollection, object Data) : IDragInfo;

internal sealed class DropInfo(DragInfo dragInfo, UIElement visualTarget, IEnumerable targetCollection, int insertIndex) : IDropInfo
{
    public object Data => dragInfo.Data;
    public IDragInfo DragInfo => dragInfo;
    public UIElement VisualTarget => visualTarget;
    public IEnumerable TargetCollection => targetCollection;
    public int InsertIndex => insertIndex;
    public DragDropEffects Effects { get; set; } = DragDropEffects.None;
    public Type? DropTargetAdorner { get; set; }
}
