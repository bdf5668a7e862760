/*
 * Code-behind for a chip bar: a checked toggle chip is brought into view after layout, and wheel
 * input scrolls the tag viewer horizontally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rentenia.Views.Controls.Components;

public partial class ScrollChipBarControl : System.Windows.Controls.UserControl
{
    public ScrollChipBarControl()
    {
        InitializeComponent();
    }

    // 选中项自动滚动到可视区
    private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement fe)
        {
            // Deferred to Loaded priority so BringIntoView runs after the checked chip's layout
            // has settled.
            fe.Dispatcher.BeginInvoke(new Action(() =>
            {
                fe.BringIntoView();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }

    private void TagScroll_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (sender is not ScrollViewer sv)
        {
            return;
        }
        // Moves one pixel per delta unit, so a 120 notch scrolls 120 pixels, and wheel-down with
        // its negative delta scrolls right.
        sv.ScrollToHorizontalOffset(sv.HorizontalOffset - e.Delta);
        e.Handled = true;
    }
}
