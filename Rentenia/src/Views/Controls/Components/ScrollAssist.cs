/*
 * Adds horizontal scrolling behaviour to a ScrollViewer through attached properties, switched on
 * and off by IsEnabled. Enabling creates per-viewer state holding two page commands and subscribes
 * to load, scroll, size and wheel events. Load, scroll and size changes end in Refresh, which
 * writes the overflow and can-scroll flags and then raises CanExecuteChanged so bound buttons
 * re-query the commands. Page commands and SelectedItem changes both go through SmoothScrollTo,
 * which animates AnimatedHorizontalOffset, and that property's change callback moves the viewer.
 * Wheel input instead scrolls immediately, without animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Rentenia.Views.Controls.Components;

/// <summary>
/// Attached-property helper that adds smooth scroll-page commands and
/// auto-scroll-into-view to any ScrollViewer.
/// </summary>
public static class ScrollAssist
{
    #region Attached Properties

    /// <summary>
    /// Only a ScrollViewer reacts: true runs Attach and false runs Detach; on other element types
    /// the value is stored but has no effect.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ScrollAssist),
            new PropertyMetadata(false, OnEnableChanged));

    /// <summary>
    /// Written by Refresh, not read by it; two-way by default so a binding here pushes the computed
    /// flag back to its source. The page-left command's CanExecute returns this value.
    /// </summary>
    public static readonly DependencyProperty CanScrollLeftProperty =
        DependencyProperty.RegisterAttached("CanScrollLeft", typeof(bool), typeof(ScrollAssist),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>
    /// Same as CanScrollLeft for the right side; the page-right command's CanExecute returns it.
    /// </summary>
    public static readonly DependencyProperty CanScrollRightProperty =
        DependencyProperty.RegisterAttached("CanScrollRight", typeof(bool), typeof(ScrollAssist),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>
    /// True when ScrollableWidth exceeds half a pixel, written by Refresh.
    /// </summary>
    public static readonly DependencyProperty HasOverflowProperty =
        DependencyProperty.RegisterAttached("HasOverflow", typeof(bool), typeof(ScrollAssist),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty ScrollPageLeftCommandProperty =
        DependencyProperty.RegisterAttached("ScrollPageLeftCommand", typeof(ICommand), typeof(ScrollAssist),
            new PropertyMetadata(null));

    public static readonly DependencyProperty ScrollPageRightCommandProperty =
        DependencyProperty.RegisterAttached("ScrollPageRightCommand", typeof(ICommand), typeof(ScrollAssist),
            new PropertyMetadata(null));

    /// <summary>
    /// Pixels scrolled per unit of wheel delta; with 0.6 a standard 120 notch moves 72 pixels.
    /// </summary>
    public static readonly DependencyProperty WheelStepProperty =
        DependencyProperty.RegisterAttached("WheelStep", typeof(double), typeof(ScrollAssist),
            new PropertyMetadata(0.6));

    /// <summary>
    /// Fraction of the viewport width moved by one page command; with 0.8 and a 500-pixel viewport
    /// a page is 400 pixels.
    /// </summary>
    public static readonly DependencyProperty PageRatioProperty =
        DependencyProperty.RegisterAttached("PageRatio", typeof(double), typeof(ScrollAssist),
            new PropertyMetadata(0.8));

    /// <summary>
    /// Setting a non-null value scrolls that item's container into view; setting null does nothing.
    /// </summary>
    public static readonly DependencyProperty SelectedItemProperty =
        DependencyProperty.RegisterAttached("SelectedItem", typeof(object), typeof(ScrollAssist),
            new PropertyMetadata(null, OnSelectedItemChanged));

    /// <summary>
    /// Holds the per-viewer commands; its presence marks the viewer as attached, and Detach clears
    /// it.
    /// </summary>
    private static readonly DependencyProperty StateProperty =
        DependencyProperty.RegisterAttached("State", typeof(ScrollState), typeof(ScrollAssist),
            new PropertyMetadata(null));

    // 动画依托的附加属性
    public static readonly DependencyProperty AnimatedHorizontalOffsetProperty =
        DependencyProperty.RegisterAttached("AnimatedHorizontalOffset", typeof(double), typeof(ScrollAssist),
            new PropertyMetadata(0.0, OnAnimatedHorizontalOffsetChanged));

    #endregion

    #region Getters / Setters

    public static bool GetIsEnabled(DependencyObject obj) => (bool)obj.GetValue(IsEnabledProperty);
    public static void SetIsEnabled(DependencyObject obj, bool value) => obj.SetValue(IsEnabledProperty, value);

    public static bool GetCanScrollLeft(DependencyObject obj) => (bool)obj.GetValue(CanScrollLeftProperty);
    public static void SetCanScrollLeft(DependencyObject obj, bool value) => obj.SetValue(CanScrollLeftProperty, value);

    public static bool GetCanScrollRight(DependencyObject obj) => (bool)obj.GetValue(CanScrollRightProperty);
    public static void SetCanScrollRight(DependencyObject obj, bool value) => obj.SetValue(CanScrollRightProperty, value);

    public static bool GetHasOverflow(DependencyObject obj) => (bool)obj.GetValue(HasOverflowProperty);
    public static void SetHasOverflow(DependencyObject obj, bool value) => obj.SetValue(HasOverflowProperty, value);

    public static ICommand GetScrollPageLeftCommand(DependencyObject obj) =>
        (ICommand)obj.GetValue(ScrollPageLeftCommandProperty);

    public static void SetScrollPageLeftCommand(DependencyObject obj, ICommand value) =>
        obj.SetValue(ScrollPageLeftCommandProperty, value);

    public static ICommand GetScrollPageRightCommand(DependencyObject obj) =>
        (ICommand)obj.GetValue(ScrollPageRightCommandProperty);

    public static void SetScrollPageRightCommand(DependencyObject obj, ICommand value) =>
        obj.SetValue(ScrollPageRightCommandProperty, value);

    public static double GetWheelStep(DependencyObject obj) => (double)obj.GetValue(WheelStepProperty);
    public static void SetWheelStep(DependencyObject obj, double value) => obj.SetValue(WheelStepProperty, value);

    public static double GetPageRatio(DependencyObject obj) => (double)obj.GetValue(PageRatioProperty);
    public static void SetPageRatio(DependencyObject obj, double value) => obj.SetValue(PageRatioProperty, value);

    public static object GetSelectedItem(DependencyObject obj) => obj.GetValue(SelectedItemProperty);
    public static void SetSelectedItem(DependencyObject obj, object value) => obj.SetValue(SelectedItemProperty, value);

    private static ScrollState GetState(DependencyObject obj) => (ScrollState)obj.GetValue(StateProperty);
    private static void SetState(DependencyObject obj, ScrollState value) => obj.SetValue(StateProperty, value);

    #endregion

    #region Attach / Detach

    private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ScrollViewer sv) return;
        if ((bool)e.NewValue)
        {
            Attach(sv);
        }
        else
        {
            Detach(sv);
        }
    }

    private static void Attach(ScrollViewer sv)
    {
        // Guards against a second Attach so handlers are not subscribed twice and the existing
        // commands are kept.
        if (GetState(sv) is not null) return;

        var state = new ScrollState
        {
            Owner = sv,
            Left = new ScrollPageCommand(sv, toRight: false),
            Right = new ScrollPageCommand(sv, toRight: true)
        };
        // The commands are published through public attached properties so XAML can bind buttons
        // to them.
        SetState(sv, state);
        SetScrollPageLeftCommand(sv, state.Left);
        SetScrollPageRightCommand(sv, state.Right);

        sv.Loaded += OnLoaded;
        sv.ScrollChanged += OnScrollChanged;
        sv.SizeChanged += OnSizeChanged;
        sv.PreviewMouseWheel += OnPreviewMouseWheel;

        // A viewer that is already loaded will not raise Loaded again, so the flags are computed
        // now.
        if (sv.IsLoaded) Refresh(sv);
    }

    private static void Detach(ScrollViewer sv)
    {
        sv.Loaded -= OnLoaded;
        sv.ScrollChanged -= OnScrollChanged;
        sv.SizeChanged -= OnSizeChanged;
        sv.PreviewMouseWheel -= OnPreviewMouseWheel;
        // Clearing the state lets a later Attach build fresh commands.
        SetState(sv, null!);
    }

    private static void OnLoaded(object? sender, RoutedEventArgs e)
    {
        var sv = (ScrollViewer)sender!;
        var state = GetState(sv);
        // Re-applies this viewer's commands on each load; SetCurrentValue leaves any bindings on
        // these properties in place.
        sv.SetCurrentValue(ScrollPageLeftCommandProperty, state.Left);
        sv.SetCurrentValue(ScrollPageRightCommandProperty, state.Right);
        Refresh(sv);
        // 再触发一次以防 Viewport 延迟
        sv.Dispatcher.BeginInvoke(new Action(() => Refresh(sv)),
            System.Windows.Threading.DispatcherPriority.Loaded);
    }

    private static void OnScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        Refresh((ScrollViewer)sender!);
    }

    private static void OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        Refresh((ScrollViewer)sender!);
    }

    /// <summary>
    /// Uses a half-pixel tolerance so fractional layout sizes do not leave a direction enabled;
    /// with ScrollableWidth 300 and offset 299.7 CanScrollRight is false, and at offset 0.3
    /// CanScrollLeft is false.
    /// </summary>
    private static void Refresh(ScrollViewer sv)
    {
        var offset = sv.HorizontalOffset;
        var max = sv.ScrollableWidth; // = Extent - Viewport

        sv.SetCurrentValue(HasOverflowProperty, max > 0.5);
        sv.SetCurrentValue(CanScrollLeftProperty, offset > 0.5);
        sv.SetCurrentValue(CanScrollRightProperty, offset < max - 0.5);

        // 命令 CanExecute 也跟随刷新
        var state = GetState(sv);
        // Refresh can run before Attach has finished or after Detach (the refresh OnLoaded queues);
        // null-conditional calls guard both the state and the commands.
        state?.Left?.RaiseCanExecuteChanged();
        state?.Right?.RaiseCanExecuteChanged();
    }

    #endregion

    #region Wheel with usable step

    /// <summary>
    /// Turns vertical wheel motion into horizontal scrolling: a wheel-down delta of -120 with step
    /// 0.6 moves the offset 72 pixels right. Marking the event handled stops the viewer's own
    /// vertical wheel handling.
    /// </summary>
    private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        var sv = (ScrollViewer)sender!;
        // Viewers with nothing to scroll, and zero deltas, pass the event on unhandled.
        if (sv.ScrollableWidth <= 0 || e.Delta == 0) return;

        var step = GetWheelStep(sv);
        var target = sv.HorizontalOffset - e.Delta * step;
        sv.ScrollToHorizontalOffset(target);
        e.Handled = true;
    }

    #endregion

    #region Auto scroll selected into view

    private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ScrollViewer sv || e.NewValue is null) return;
        BringIntoView(sv, e.NewValue);
    }

    /// <summary>
    /// Looks up the generated container for the item; if none exists yet, retries once at Loaded
    /// priority after layout and gives up silently if it is still absent.
    /// </summary>
    private static void BringIntoView(ScrollViewer sv, object item)
    {
        // Works only when the viewer's direct content is an ItemsControl; any other content is
        // ignored.
        if (sv.Content is not System.Windows.Controls.ItemsControl itemsControl) return;
        var gen = itemsControl.ItemContainerGenerator;
        if (gen.ContainerFromItem(item) is FrameworkElement container)
        {
            ScrollToElement(sv, container);
        }
        else
        {
            sv.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (gen.ContainerFromItem(item) is FrameworkElement c)
                    ScrollToElement(sv, c);
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }

    private static void ScrollToElement(ScrollViewer sv, FrameworkElement container)
    {
        if (sv.Content is not FrameworkElement content) return;
        // Measures the container's left edge in the content's coordinates, which line up with
        // HorizontalOffset when the content scrolls as a whole.
        var pos = container.TransformToAncestor(content).Transform(new Point(0, 0));
        var elLeft = pos.X;
        var elRight = elLeft + container.ActualWidth;
        var viewLeft = sv.HorizontalOffset;
        var viewRight = viewLeft + sv.ViewportWidth;

        // 元素已完全在可视区则不动
        if (elLeft >= viewLeft && elRight <= viewRight) return;

        // Scrolls just far enough to reveal the element plus a 24-pixel margin on the side where
        // it was hidden; with view 100 to 400 and element 420 to 480 the target is 480 - 300 + 24
        // = 204.
        var target = elLeft < viewLeft
            ? elLeft - 24          // 左侧露出 24px
            : elRight - sv.ViewportWidth + 24; // 右侧露出 24px

        SmoothScrollTo(sv, target);
    }

    #endregion

    #region Smooth scroll page

    /// <summary>
    /// Execute on both commands ends here, moving one page from the current offset; a viewer with
    /// zero viewport width is skipped.
    /// </summary>
    internal static void ScrollPage(ScrollViewer sv, bool toRight)
    {
        if (sv.ViewportWidth <= 0) return;

        var pageWidth = sv.ViewportWidth * GetPageRatio(sv);
        var target = sv.HorizontalOffset + (toRight ? pageWidth : -pageWidth);
        SmoothScrollTo(sv, target);
    }

    /// <summary>
    /// Each animated frame of AnimatedHorizontalOffset becomes a ScrollToHorizontalOffset call,
    /// because HorizontalOffset itself is read-only and cannot be animated.
    /// </summary>
    private static void OnAnimatedHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ScrollViewer sv)
            sv.ScrollToHorizontalOffset((double)e.NewValue);
    }

    private static void SmoothScrollTo(ScrollViewer sv, double targetOffset)
    {
        // Clamps into 0..ScrollableWidth so the animation never runs toward an unreachable offset.
        var validTarget = Math.Max(0, Math.Min(targetOffset, sv.ScrollableWidth));
        // Moves under one pixel, or a viewer with zero viewport width, jump straight to the target
        // without animating.
        if (Math.Abs(validTarget - sv.HorizontalOffset) < 1.0 || sv.ViewportWidth <= 0)
        {
            sv.ScrollToHorizontalOffset(validTarget);
            return;
        }

        // 基于距离计算动画时长，距离越大耗时越久 (最短 0.2s, 最长 0.4s)
        var distance = Math.Abs(validTarget - sv.HorizontalOffset);
        // Takes 0.3 s per full viewport of distance, clamped to 0.2 to 0.4 s; with viewport 500,
        // distance 400 gives 0.24 s, distance 200 gives 0.2 s and distance 1000 gives 0.4 s.
        var duration = Math.Min(0.4, Math.Max(0.2, (distance / sv.ViewportWidth) * 0.3));

        var animation = new DoubleAnimation
        {
            To = validTarget,
            Duration = System.TimeSpan.FromSeconds(duration),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            FillBehavior = FillBehavior.Stop
        };
        // FillBehavior.Stop drops the animated value when the animation ends, so the final offset
        // is applied explicitly here.
        animation.Completed += (_, _) => sv.ScrollToHorizontalOffset(validTarget);
        // Cancels any running animation, then seeds the base value with the real offset so the new
        // animation, which has no From, starts where the viewer is now rather than from a stale
        // value.
        sv.BeginAnimation(AnimatedHorizontalOffsetProperty, null);
        sv.SetCurrentValue(AnimatedHorizontalOffsetProperty, sv.HorizontalOffset);
        sv.BeginAnimation(AnimatedHorizontalOffsetProperty, animation);
    }

    #endregion

    // 用于命令绑定的内部类
    private sealed class ScrollState
    {
        public ScrollViewer Owner = null!;
        public ScrollPageCommand Left = null!;
        public ScrollPageCommand Right = null!;
    }

    /// <summary>
    /// Per-viewer page command whose CanExecute mirrors the CanScroll flags; Refresh raises
    /// CanExecuteChanged after each update so bound buttons re-query it.
    /// </summary>
    private sealed class ScrollPageCommand : ICommand
    {
        private readonly ScrollViewer _sv;
        private readonly bool _toRight;

        public ScrollPageCommand(ScrollViewer sv, bool toRight) => (_sv, _toRight) = (sv, toRight);

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) =>
            _toRight ? GetCanScrollRight(_sv) : GetCanScrollLeft(_sv);

        public void Execute(object? parameter) => ScrollPage(_sv, _toRight);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, System.EventArgs.Empty);
    }
}
