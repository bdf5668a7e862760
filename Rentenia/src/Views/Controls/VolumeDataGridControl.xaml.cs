using System.Windows.Controls;
using System.Windows.Input;
using Rentenia.Views.Utility;

namespace Rentenia.Views.Controls;

public partial class VolumeDataGridControl : UserControl
{
    public VolumeDataGridControl()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Wheel handler for the inner grid: at the top or bottom edge it hands the wheel delta to the
    /// nearest outer ScrollViewer.
    /// </summary>
    private void IntelligentScroll(object sender, MouseWheelEventArgs e)
    {
        if (sender is not DataGrid me)
        {
            // Only a DataGrid sender is handled; any other sender throws.
            throw new NotImplementedException("IntelligentScroll is only implemented for DataGrids");
        }

        ScrollViewer? myScrollViewer = me.FindVisualChild<ScrollViewer>();
        var useParentScroller = false;

        // If manipulating my grid, check if scrolling directly this grid showed data; if nothing more to scroll, let parent scroll
        if (myScrollViewer is not null)
        {
            switch (e.Delta)
            {
                case > 0 when myScrollViewer.VerticalOffset == 0:
                // Exact equality is not used at the bottom because offset and scrollable height
                // are doubles; within 0.01 counts as the end.
                case < 0 when Math.Abs(myScrollViewer.VerticalOffset - myScrollViewer.ScrollableHeight) < 0.01:
                    // scrolling up but there's nothing more to show, or scrolling down but there's nothing more to show, when no more data left to scroll
                    useParentScroller = true;
                    break;
            }
        }

        // Mid-range scrolls return without touching the event, so the grid scrolls itself as
        // usual.
        if (!useParentScroller)
            return;

        var parentScroller = myScrollViewer?.GetParentOfType<ScrollViewer>();
        // Delta is positive when scrolling up, so subtracting it moves the parent up; one notch of
        // 120 moves the parent by 120 units.
        parentScroller?.ScrollToVerticalOffset(parentScroller.VerticalOffset - e.Delta);
    }
}
