// Stand-in for the package MaterialDesignThemes (MaterialDesignThemes.Wpf), written for this project.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// Shows the messages of its <see cref="MessageQueue"/> one at a time, each for its duration,
/// and collapses when the queue is empty.
/// </summary>
public class Snackbar : UserControl
{
    public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
        nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
        new PropertyMetadata(null, OnMessageQueueChanged));

    private readonly DispatcherTimer _timer;

    static Snackbar()
    {
        BackgroundProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32))));
        ForegroundProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.Inherits));
        PaddingProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(new Thickness(16, 8, 16, 8)));
    }

    public Snackbar()
    {
        _timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
        _timer.Tick += (_, _) =>
        {
            _timer.Stop();
            ShowNext();
        };
        Visibility = Visibility.Collapsed;
        // A snackbar always has a queue, so callers can enqueue without setting one in XAML.
        SetCurrentValue(MessageQueueProperty, new SnackbarMessageQueue());
    }

    public SnackbarMessageQueue? MessageQueue
    {
        get => (SnackbarMessageQueue?)GetValue(MessageQueueProperty);
        set => SetValue(MessageQueueProperty, value);
    }

    private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var snackbar = (Snackbar)d;
        (e.OldValue as SnackbarMessageQueue)?.Attach(null);
        (e.NewValue as SnackbarMessageQueue)?.Attach(snackbar);
        snackbar.ShowNext();
    }

    /// <summary>
    /// Shows the next queued message unless one is still on screen; hides when none is left.
    /// </summary>
    internal void ShowNext()
    {
        if (_timer.IsEnabled) return;
        if (MessageQueue is not { } queue || !queue.TryDequeue(out var message))
        {
            Content = null;
            Visibility = Visibility.Collapsed;
            return;
        }
        Content = message.Content;
        Visibility = Visibility.Visible;
        _timer.Interval = message.Duration;
        _timer.Start();
    }
}
