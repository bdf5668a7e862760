using System;
using Rentenia.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Rentenia.Views.Controls;
public partial class PerfusionDataGridControl
{
    public PerfusionDataGridControl()
    {
        InitializeComponent();
    }

    /// <summary>
    ///     Allows you to scroll to the next Grid if you're at the top / bottom
    ///     of the previous Grid
    /// </summary>
    private void IntelligentScroll(object sender, MouseWheelEventArgs e)
    {
        // Any sender other than a DataGrid throws on the next line, so this handler must only be
        // attached to grids.
        var grid = sender as DataGrid;
        if (!(sender is DataGrid)) throw new NotImplementedException("IntelligentScroll is only implemented for DataGrids");

        var innerScrollViewer = GetFirstChildOfType<ScrollViewer>(grid);
        var scrollOuterScrollViewer = false;

        if (innerScrollViewer == null) return;

        // Positive delta is wheel-up. The outer viewer takes over only when the grid is already at
        // its top going up, or at its bottom going down.
        switch (e.Delta)
        {
            // if scroll is 0 the grids scroll is there or
            // if the scroll isnt there dont even worry about it
            case > 0 when innerScrollViewer.VerticalOffset == 0:
            // Offsets are doubles, so "at the bottom" means within 0.01 of ScrollableHeight.
            case < 0 when Math.Abs(innerScrollViewer.VerticalOffset - innerScrollViewer.ScrollableHeight) < 0.01:
                scrollOuterScrollViewer = true;
                break;
        }

        // The grid can still scroll in this direction, so the event is left to it.
        if (!scrollOuterScrollViewer) return;

        var outerScrollViewer = GetParentOfType<ScrollViewer>(innerScrollViewer);

        //Scroll using the scrollviewers scroll. If not added then the default DataGrid
        // scroll will be applied which means you cant exit and enter the DataGrid
        outerScrollViewer?.ScrollToVerticalOffset(outerScrollViewer.VerticalOffset - e.Delta);
    }

    /// <summary>
    ///     Gets the first child of type T of the prop object.
    /// </summary>
    private static T GetFirstChildOfType<T>(DependencyObject prop) where T : DependencyObject
    {
        // Depth-first: descends into each child before trying its next sibling, and returns null
        // when no descendant matches.
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(prop); i++)
        {
            var child = VisualTreeHelper.GetChild(prop, i);

            if (child is T dependencyObject)
                return dependencyObject;

            var childReturn = GetFirstChildOfType<T>(child);
            if (childReturn != null)
                return childReturn;
        }

        return null;
    }

    /// <summary>
    ///     Gets the parent of type T of the control object.
    /// </summary>
    private static T GetParentOfType<T>(DependencyObject control) where T : DependencyObject
    {
        // Starts from the parent, so the given control itself is never returned. Returns null once
        // the visual root is passed.
        while (true)
        {
            var parent = VisualTreeHelper.GetParent(control);

            switch (parent)
            {
                case null:
                    return null;
                case T dependencyObject:
                    return dependencyObject;
            }

            control = parent;
        }
    }
}
