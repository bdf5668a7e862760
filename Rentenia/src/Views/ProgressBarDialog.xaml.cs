using System.Windows;
using Rentenia.Utility;

namespace Rentenia.Views;

/// <summary>
/// Shows a message and a running bar while a task runs, and closes itself when the task ends.
/// </summary>
public partial class ProgressBarDialog
{
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    /// <summary>
    /// Cancelled by the cancel button; hand it to the task.
    /// </summary>
    public CancellationToken CancellationToken => _cancellationTokenSource.Token;

    public ProgressBarDialog(bool cancellable, string messageKey)
    {
        InitializeComponent();
        MessageTextBlock.Text = RenteniaUtility.GetResourceByResourceKey(messageKey);
        CancelButton.Visibility = cancellable ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Waits for the task, then closes the dialog on its own thread, whatever thread the caller
    /// goes on with.
    /// </summary>
    public async Task SetTask(Task task)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        finally
        {
            Dispatcher.Invoke(Close);
        }
    }

    private void CancelButtonClick(object sender, RoutedEventArgs e)
    {
        CancelButton.IsEnabled = false;
        _cancellationTokenSource.Cancel();
    }
}
