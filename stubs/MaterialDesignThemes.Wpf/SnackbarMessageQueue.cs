// Stand-in for the package MaterialDesignThemes (MaterialDesignThemes.Wpf), written for this project.
namespace MaterialDesignThemes.Wpf;

/// <summary>
/// Messages waiting for a <see cref="Snackbar"/>, shown one at a time in the order queued.
/// Enqueue may be called from any thread.
/// </summary>
public class SnackbarMessageQueue
{
    private readonly Queue<(object Content, TimeSpan Duration)> _messages = new();
    private Snackbar? _snackbar;

    /// <summary>A message queued without a duration stays on screen for three seconds.</summary>
    public void Enqueue(object content) => Enqueue(content, TimeSpan.FromSeconds(3));

    public void Enqueue(object content, TimeSpan duration)
    {
        Snackbar? snackbar;
        lock (_messages)
        {
            _messages.Enqueue((content, duration));
            snackbar = _snackbar;
        }
        // Without a snackbar yet, the message waits until one takes this queue.
        snackbar?.Dispatcher.BeginInvoke(snackbar.ShowNext);
    }

    internal void Attach(Snackbar? snackbar)
    {
        lock (_messages) _snackbar = snackbar;
    }

    internal bool TryDequeue(out (object Content, TimeSpan Duration) message)
    {
        lock (_messages) return _messages.TryDequeue(out message);
    }
}
