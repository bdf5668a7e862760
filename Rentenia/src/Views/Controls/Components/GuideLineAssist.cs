/*
 * Attached properties that track where the selected item's container sits inside an ItemsControl,
 * and publish a horizontal offset, an indent and a visibility flag for a guide line to bind to.
 * Setting IsEnabled creates a per-owner GuideState and hooks Loaded, Unloaded, SizeChanged, the
 * enclosing ScrollViewer's ScrollChanged and the Source generator's StatusChanged. Each of these,
 * and any input property change, goes through QueueMeasure. QueueMeasure coalesces triggers into
 * one dispatcher callback that runs Measure. Measure transforms the container's position into
 * owner coordinates and writes OffsetX, IndentX and IsValid. A failed transform is retried a
 * limited number of times before the guide is marked invalid, and disabling unhooks everything and
 * drops the state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Rentenia.Views.Controls.Components;

public partial class GuideLineAssist
{
    /// <summary>
    /// Upper bound on consecutive requeues after a failed transform; RetryCount resets on success,
    /// on input changes and on reload.
    /// </summary>
    private const int MaxRetry = 6;
    /// <summary>
    /// Offset and indent changes of a quarter unit or less are not written, so tiny layout jitter
    /// does not push new values to bindings.
    /// </summary>
    private const double Epsilon = 0.25;

    /// <summary>
    /// Turning this on for a FrameworkElement attaches the tracking and turning it off detaches it;
    /// targets that are not FrameworkElements are ignored.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
        "IsEnabled",
        typeof(bool),
        typeof(GuideLineAssist),
        new PropertyMetadata(false, OnIsEnabledChanged));

    /// <summary>
    /// Source, SelectedItem, CenterShift, MinIndent and MaxIndent are inputs: a change on an
    /// enabled owner resets retries, re-resolves scroller and generator, and queues a measure.
    /// </summary>
    public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached(
        "Source",
        typeof(ItemsControl),
        typeof(GuideLineAssist),
        new PropertyMetadata(default(ItemsControl), OnInputChanged));

    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.RegisterAttached(
        "SelectedItem",
        typeof(object),
        typeof(GuideLineAssist),
        new PropertyMetadata(default(object), OnInputChanged));

    public static readonly DependencyProperty CenterShiftProperty = DependencyProperty.RegisterAttached(
        "CenterShift",
        typeof(double),
        typeof(GuideLineAssist),
        new PropertyMetadata(0.0, OnInputChanged));

    /// <summary>
    /// Lower bound on the span that is added to OffsetX to form IndentX.
    /// </summary>
    public static readonly DependencyProperty MinIndentProperty = DependencyProperty.RegisterAttached(
        "MinIndent",
        typeof(double),
        typeof(GuideLineAssist),
        new PropertyMetadata(24.0, OnInputChanged));

    /// <summary>
    /// Infinity by default, so only MinIndent constrains the span unless this is set.
    /// </summary>
    public static readonly DependencyProperty MaxIndentProperty = DependencyProperty.RegisterAttached(
        "MaxIndent",
        typeof(double),
        typeof(GuideLineAssist),
        new PropertyMetadata(double.PositiveInfinity, OnInputChanged));

    /// <summary>
    /// OffsetX, IndentX and IsValid are outputs written by Measure through SetCurrentValue, which
    /// leaves any binding on them in place.
    /// </summary>
    public static readonly DependencyProperty OffsetXProperty = DependencyProperty.RegisterAttached(
        "OffsetX",
        typeof(double),
        typeof(GuideLineAssist),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty IndentXProperty = DependencyProperty.RegisterAttached(
        "IndentX",
        typeof(double),
        typeof(GuideLineAssist),
        new FrameworkPropertyMetadata(24.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty IsValidProperty = DependencyProperty.RegisterAttached(
        "IsValid",
        typeof(bool),
        typeof(GuideLineAssist),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>
    /// Holds the owner's GuideState; a non-null value means the owner is attached.
    /// </summary>
    private static readonly DependencyProperty StateProperty = DependencyProperty.RegisterAttached(
        "State",
        typeof(GuideState),
        typeof(GuideLineAssist));

    /// <summary>
    /// Set on the found ScrollViewer so the shared static ScrollChanged handler can tell which
    /// owner to re-measure.
    /// </summary>
    private static readonly DependencyProperty OwnerOnScrollerProperty = DependencyProperty.RegisterAttached(
        "OwnerOnScroller",
        typeof(FrameworkElement),
        typeof(GuideLineAssist));

    public static bool GetIsEnabled(DependencyObject obj)
        => (bool)obj.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(DependencyObject obj, bool value)
        => obj.SetValue(IsEnabledProperty, value);

    public static ItemsControl? GetSource(DependencyObject obj)
        => (ItemsControl?)obj.GetValue(SourceProperty);

    public static void SetSource(DependencyObject obj, ItemsControl? value)
        => obj.SetValue(SourceProperty, value);

    public static object? GetSelectedItem(DependencyObject obj)
        => obj.GetValue(SelectedItemProperty);
    
    public static void SetSelectedItem(DependencyObject obj, object? value)
        => obj.SetValue(SelectedItemProperty, value);

    public static double GetCenterShift(DependencyObject obj)
        => (double)obj.GetValue(CenterShiftProperty);
    
    public static void SetCenterShift(DependencyObject obj, double value)
        => obj.SetValue(CenterShiftProperty, value);

    public static double GetMinIndent(DependencyObject obj)
        => (double)obj.GetValue(MinIndentProperty);
    
    public static void SetMinIndent(DependencyObject obj, double value)
        => obj.SetValue(MinIndentProperty, value);

    public static double GetMaxIndent(DependencyObject obj)
        => (double)obj.GetValue(MaxIndentProperty);
    
    public static void SetMaxIndent(DependencyObject obj, double value)
        => obj.SetValue(MaxIndentProperty, value);

    public static double GetOffsetX(DependencyObject obj)
        => (double)obj.GetValue(OffsetXProperty);
    
    public static void SetOffsetX(DependencyObject obj, double value)
        => obj.SetValue(OffsetXProperty, value);

    public static double GetIndentX(DependencyObject obj)
        => (double)obj.GetValue(IndentXProperty);
    
    public static void SetIndentX(DependencyObject obj, double value)
        => obj.SetValue(IndentXProperty, value);

    public static bool GetIsValid(DependencyObject obj)
        => (bool)obj.GetValue(IsValidProperty);
    
    public static void SetIsValid(DependencyObject obj, bool value)
        => obj.SetValue(IsValidProperty, value);


    private static GuideState? GetState(DependencyObject obj)
        => obj.GetValue(StateProperty) as GuideState;

    private static void SetState(DependencyObject obj, GuideState? value)
    {
        if (obj != null)
            obj.SetValue(StateProperty, value);
    }

    private static FrameworkElement? GetOwnerOnScroller(DependencyObject obj)
        => (FrameworkElement?)obj.GetValue(OwnerOnScrollerProperty);

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement owner)
            return;

        if ((bool)e.NewValue)
            Attach(owner);
        else
            Detach(owner);
    }

    private static void Attach(FrameworkElement owner)
    {
        if (GetState(owner) != null)
            return;

        // IsActive starts true even before Loaded, so size and input changes can queue measures
        // right away.
        var st = new GuideState { Owner = owner, IsActive = true };
        SetState(owner, st);

        owner.Loaded += OnReload;
        owner.Unloaded += OnUnloaded;
        owner.SizeChanged += OnSizeChanged;

        EnsureScroller(owner, st);
        EnsureGenerator(owner, st);

        // An owner that is already loaded will not raise Loaded again, so the first measure is
        // queued here instead.
        if (owner.IsLoaded)
            QueueMeasure(owner);
    }

    /// <summary>
    /// Unhooks everything Attach and the Ensure* calls hooked, then drops the state.
    /// </summary>
    private static void Detach(FrameworkElement owner)
    {
        GuideState? st = GetState(owner);
        if (st == null)
            return;

        owner.Loaded -= OnReload;
        owner.Unloaded -= OnUnloaded;
        owner.SizeChanged -= OnSizeChanged;

        // The stored delegate is the same instance that was subscribed, which is what lets it be
        // removed.
        if (st is { Generator: not null, GeneratorStatusHandler: not null })
            st.Generator.StatusChanged -= st.GeneratorStatusHandler;

        // Passing null unhooks ScrollChanged and clears the back-reference on the old scroller.
        SetScroller(owner, st, null);
        // Makes any callback that is already queued skip Measure.
        st.IsActive = false;
        SetState(owner, null);
    }

    /// <summary>
    /// Follows the ScrollViewer around Source (or the owner), so scrolling the chips re-measures.
    /// </summary>
    private static void EnsureScroller(FrameworkElement owner, GuideState st)
    {
        // The search starts at Source when it is set, otherwise at the owner, and the start
        // element itself counts as a match.
        DependencyObject start = (DependencyObject?)GetSource(owner) ?? owner;
        SetScroller(owner, st, FindAncestor<ScrollViewer>(start));
    }

    private static void SetScroller(FrameworkElement owner, GuideState st, ScrollViewer? scroller)
    {
        // The same scroller, or null on both sides, leaves the wiring untouched, so repeated
        // Ensure calls do not stack subscriptions.
        if (ReferenceEquals(scroller, st.Scroller)) return;

        if (st.Scroller != null)
        {
            st.Scroller.ScrollChanged -= OnScrollChanged;
            st.Scroller.ClearValue(OwnerOnScrollerProperty);
        }

        st.Scroller = scroller;

        if (scroller != null)
        {
            scroller.SetValue(OwnerOnScrollerProperty, owner);
            scroller.ScrollChanged += OnScrollChanged;
        }
    }

    private static void OnInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement owner)
            return;

        GuideState? st = GetState(owner);
        // Owners that were never enabled keep no state, so input changes on them do nothing.
        if (st == null)
            return;

        st.RetryCount = 0;
        EnsureScroller(owner, st);
        EnsureGenerator(owner, st);
        QueueMeasure(owner);
    }

    private static void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (sender is not ScrollViewer sv)
            return;

        FrameworkElement? owner = GetOwnerOnScroller(sv);
        if (GetState(owner) != null)
            QueueMeasure(owner);
    }

    private static void EnsureGenerator(FrameworkElement owner, GuideState st)
    {
        var source = GetSource(owner);
        var gen = source?.ItemContainerGenerator;
        // The same generator, or null on both sides, keeps the current subscription.
        if (ReferenceEquals(gen, st.Generator)) return;

        if (st is { Generator: not null, GeneratorStatusHandler: not null })
        {
            st.Generator.StatusChanged -= st.GeneratorStatusHandler;
        }

        st.Generator = gen;

        if (gen != null)
        {
            // The local function captures owner and is kept in the state, because only that same
            // delegate instance can be unsubscribed later. StatusChanged lets a container that did
            // not exist yet be measured once it is generated.
            void Handler(object? sender, EventArgs args) => QueueMeasure(owner);
            st.GeneratorStatusHandler = Handler;
            gen.StatusChanged += Handler;
        }
        else
        {
            st.GeneratorStatusHandler = null;
        }
    }
    
    private static void OnReload(object? sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement owner)
            return;

        GuideState? st = GetState(owner);
        if (st == null)
            return;

        // Reactivates an owner that Unloaded deactivated, and re-resolves scroller and generator
        // because the ancestor walk depends on where the owner now sits.
        st.IsActive = true;
        st.RetryCount = 0;

        EnsureScroller(owner, st);
        EnsureGenerator(owner, st);
        QueueMeasure(owner);
    }

    private static void OnUnloaded(object? sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement owner)
            return;

        GuideState? st = GetState(owner);
        if (st == null)
            return;

        // Deactivating makes a queued callback skip Measure, and IsValid is forced false so the
        // guide is hidden while the owner is unloaded.
        st.IsActive = false;
        st.MeasurePending = false;
        owner.SetCurrentValue(IsValidProperty, false);
    }

    private static void OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // No state check is needed here, because QueueMeasure ignores owners without state.
        if (sender is FrameworkElement owner)
            QueueMeasure(owner);
    }

    // ---------------- core ----------------

    private static void QueueMeasure(FrameworkElement owner)
    {
        GuideState? st = GetState(owner);
        // Only one callback is queued per owner at a time; triggers that arrive before it runs are
        // dropped, since that callback reads the layout as it is when it runs.
        if (st == null || !st.IsActive || st.MeasurePending)
            return;

        st.MeasurePending = true;
        // Loaded priority is below Render, so pending layout runs before the callback reads
        // positions.
        owner.Dispatcher.BeginInvoke(
            () =>
            {
                // The flag is cleared before Measure so that a Fail inside Measure can queue its
                // retry.
                st.MeasurePending = false;
                // The identity check skips the run if, after queueing, the owner was detached, or
                // detached and attached again with a new state.
                if (ReferenceEquals(GetState(owner), st) && st.IsActive)
                    Measure(owner);
            },
            DispatcherPriority.Loaded);
    }

    private static void Measure(FrameworkElement owner)
    {
        GuideState? st = GetState(owner);
        if (st == null || !st.IsActive)
            return;

        ItemsControl? items = GetSource(owner);
        var item = GetSelectedItem(owner);
        // No Source, no realized container (virtualized or unselected) or zero width means there is
        // nothing to place under, so the guide hides.
        if (items?.ItemContainerGenerator.ContainerFromItem(item) is not FrameworkElement container ||
            container.ActualWidth <= 0)
        {
            Hide(owner, st);
            return;
        }

        try
        {
            var globalPos = container.TransformToAncestor(owner).Transform(new Point(0, 0));
            // Worked example: a container at X 100 with width 60 and CenterShift 0 gives 100 + 10
            // + 0 = 110.
            var offsetX = globalPos.X + container.ActualWidth / 6 + GetCenterShift(owner);

            // check visibility on scroller
            var visible = false;
            if (st.Scroller != null)
            {
                var sp = container.TransformToAncestor(st.Scroller).Transform(new Point(0, 0));
                // Visible when the container's horizontal extent overlaps 0 to ViewportWidth in
                // scroller coordinates; for example, left -50 with width 60 still shows its last
                // 10 units. With no scroller this stays false, so IsValid is written false.
                visible = sp.X + container.ActualWidth > 0 && sp.X < st.Scroller.ViewportWidth;
            }

            var minIndent = GetMinIndent(owner);
            var maxIndent = GetMaxIndent(owner);

            // Clamps offsetX into MinIndent..MaxIndent; if MinIndent exceeds MaxIndent, MinIndent
            // wins because Max is applied last.
            var clampedSpan = Math.Max(minIndent, Math.Min(maxIndent, offsetX));
            // Continuing with 110 and the defaults 24 and infinity, the span is 110 and the indent
            // 220. With MaxIndent 50 the indent is 160, and with offsetX 10 the span rises to 24
            // for an indent of 34.
            var indent = offsetX + clampedSpan;

            WriteIfChanged(owner, OffsetXProperty, GetOffsetX(owner), offsetX);
            WriteIfChanged(owner, IndentXProperty, GetIndentX(owner), indent);

            if (GetIsValid(owner) != visible)
                owner.SetCurrentValue(IsValidProperty, visible);

            st.Measured = true;
            st.RetryCount = 0;
        }
        catch (InvalidOperationException)
        {
            // TransformToAncestor throws InvalidOperationException when the owner is not an
            // ancestor of the container, and that case is retried instead of hidden at once.
            Fail(owner, st);
        }
    }

    private static void WriteIfChanged(FrameworkElement owner, DependencyProperty dp, double oldV, double newV)
    {
        if (Math.Abs(oldV - newV) > Epsilon)
            owner.SetCurrentValue(dp, newV);
    }

    private static void Hide(FrameworkElement owner, GuideState st)
    {
        st.Measured = false;
        if (GetIsValid(owner))
            owner.SetCurrentValue(IsValidProperty, false);
    }

    private static void Fail(FrameworkElement owner, GuideState st)
    {
        st.Measured = false;
        // RetryCount stays at the limit until an input change, a reload or a successful measure
        // resets it, so further failures before then hide the guide without retrying.
        if (st.RetryCount >= MaxRetry)
        {
            if (GetIsValid(owner))
                owner.SetCurrentValue(IsValidProperty, false);

            return;
        }

        st.RetryCount++;
        // The retry uses the same coalescing path, so it waits for the next dispatcher pass.
        QueueMeasure(owner);
    }

    // ---- Helper: 若 Source 沒寫、Scroller 為 null，嘗試用 LogicalTree 找一次第一個 ItemsControl ----
    private static T? FindAncestor<T>(DependencyObject start) where T : DependencyObject
    {
        DependencyObject? node = start;
        while (node != null)
        {
            if (node is T typed) return typed;
            // The visual parent is preferred, and the logical parent is used only where the visual
            // parent is null; the method returns null once the walk runs out of parents.
            node = VisualTreeHelper.GetParent(node) ??
                   LogicalTreeHelper.GetParent(node);
        }

        return null;
    }

    /// <summary>
    /// Per-owner bookkeeping: the current scroller and generator subscriptions, kept so they can be
    /// swapped or removed. It also holds IsActive (false while unloaded or detached),
    /// MeasurePending (a callback is queued) and the failure retry count.
    /// </summary>
    private sealed class GuideState
    {
        public FrameworkElement Owner = null!;
        public ScrollViewer? Scroller;
        public ItemContainerGenerator? Generator;
        public EventHandler? GeneratorStatusHandler;
        public bool IsActive;
        public bool Measured;
        public bool MeasurePending;
        public int RetryCount;
    }
}
