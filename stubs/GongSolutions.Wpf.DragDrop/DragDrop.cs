// Stand-in for the package gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop), written for this project.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop;

/// <summary>
/// Attached properties that let the items of an ItemsControl (e.g. a ListBox) be dragged with the
/// mouse and dropped on another or the same ItemsControl, whose <see cref="IDropTarget"/> handler
/// decides and performs the drop.
/// </summary>
public static class DragDrop
{
    private const string DataFormat = "GongSolutions.Wpf.DragDrop.DragInfo";

    public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
        "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

    public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
        "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

    public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
        "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

    public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);
    public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);
    public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);
    public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);
    public static IDropTarget? GetDropHandler(UIElement target) => (IDropTarget?)target.GetValue(DropHandlerProperty);
    public static void SetDropHandler(UIElement target, IDropTarget? value) => target.SetValue(DropHandlerProperty, value);

    // The press that may become a drag: the list, the item and where the mouse went down.
    private static (ItemsControl Source, object Item, Point Start)? _pressed;
    private static Adorner? _adorner;

    private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ItemsControl itemsControl) return;
        itemsControl.PreviewMouseLeftButtonDown -= SourceMouseDown;
        itemsControl.PreviewMouseMove -= SourceMouseMove;
        if (!(bool)e.NewValue) return;
        itemsControl.PreviewMouseLeftButtonDown += SourceMouseDown;
        itemsControl.PreviewMouseMove += SourceMouseMove;
    }

    private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ItemsControl itemsControl) return;
        itemsControl.DragEnter -= TargetDragOver;
        itemsControl.DragOver -= TargetDragOver;
        itemsControl.DragLeave -= TargetDragLeave;
        itemsControl.Drop -= TargetDrop;
        if (!(bool)e.NewValue) return;
        itemsControl.AllowDrop = true;
        itemsControl.DragEnter += TargetDragOver;
        itemsControl.DragOver += TargetDragOver;
        itemsControl.DragLeave += TargetDragLeave;
        itemsControl.Drop += TargetDrop;
    }

    private static void SourceMouseDown(object sender, MouseButtonEventArgs e)
    {
        var source = (ItemsControl)sender;
        // Only a press on an item container starts a drag; a press on a scroll bar or empty space does not.
        var container = e.OriginalSource is DependencyObject element ? ItemsControl.ContainerFromElement(source, element) : null;
        var item = container is null ? null : source.ItemContainerGenerator.ItemFromContainer(container);
        _pressed = item is null || item == DependencyProperty.UnsetValue ? null : (source, item, e.GetPosition(source));
    }

    private static void SourceMouseMove(object sender, MouseEventArgs e)
    {
        if (_pressed is not { } pressed || pressed.Source != sender) return;
        if (e.LeftButton != MouseButtonState.Pressed)
        {
            _pressed = null;
            return;
        }
        var moved = e.GetPosition(pressed.Source) - pressed.Start;
        if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
            Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
        _pressed = null;
        var dragInfo = new DragInfo(pressed.Source, ItemsOf(pressed.Source), pressed.Item);
        // Blocks until the item is dropped or the drag is cancelled.
        System.Windows.DragDrop.DoDragDrop(pressed.Source, new DataObject(DataFormat, dragInfo), DragDropEffects.Move | DragDropEffects.Copy);
        RemoveAdorner();
    }

    private static void TargetDragOver(object sender, DragEventArgs e)
    {
        var target = (ItemsControl)sender;
        var dropInfo = CreateDropInfo(target, e, out var container);
        if (dropInfo is not null && GetDropHandler(target) is { } handler)
        {
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
        }
        else
        {
            e.Effects = DragDropEffects.None;
        }
        RemoveAdorner();
        // Items inside a ScrollViewer have their own adorner layer, so take the adorned element's.
        var adorned = container ?? target;
        if (e.Effects != DragDropEffects.None && dropInfo?.DropTargetAdorner is { } adornerType &&
            AdornerLayer.GetAdornerLayer(adorned) is { } layer)
        {
            _adorner = (Adorner)Activator.CreateInstance(adornerType, adorned)!;
            layer.Add(_adorner);
        }
        e.Handled = true;
    }

    private static void TargetDragLeave(object sender, DragEventArgs e) => RemoveAdorner();

    private static void TargetDrop(object sender, DragEventArgs e)
    {
        RemoveAdorner();
        var target = (ItemsControl)sender;
        if (CreateDropInfo(target, e, out _) is { } dropInfo && GetDropHandler(target) is { } handler)
        {
            handler.Drop(dropInfo);
        }
        e.Handled = true;
    }

    /// <summary>
    /// Null when the drag carries no item from one of these lists.
    /// </summary>
    private static DropInfo? CreateDropInfo(ItemsControl target, DragEventArgs e, out UIElement? container)
    {
        container = null;
        if (e.Data.GetData(DataFormat) is not DragInfo dragInfo) return null;
        var insertIndex = target.Items.Count;
        if (e.OriginalSource is DependencyObject element &&
            ItemsControl.ContainerFromElement(target, element) is FrameworkElement over)
        {
            container = over;
            insertIndex = target.ItemContainerGenerator.IndexFromContainer(over);
            // In the lower half of an item the drop goes after it.
            if (e.GetPosition(over).Y > over.ActualHeight / 2) insertIndex++;
        }
        return new DropInfo(dragInfo, target, ItemsOf(target), insertIndex);
    }

    private static IEnumerable ItemsOf(ItemsControl itemsControl) =>
        itemsControl.ItemsSource is { } itemsSource ? CollectionViewSource.GetDefaultView(itemsSource) : itemsControl.Items;

    private static void RemoveAdorner()
    {
        if (_adorner is null) return;
        AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
        _adorner = null;
    }
}
