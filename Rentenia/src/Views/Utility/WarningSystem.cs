using System.Windows;
using MaterialDesignThemes.Wpf;

namespace Rentenia.Views.Utility;

/// <summary>
/// Shows warnings as WarningDialog windows and short notes on the main window's snackbar. Callers
/// may run on pool threads, so every call is carried to the UI thread.
/// </summary>
public class WarningSystem : IWarningSystem
{
    private Snackbar? _snackbar;

    public bool? ShowDialogString(WarningWindowKind kind, bool waitForResponse, string message)
    {
        return Application.Current.Dispatcher.Invoke(() =>
        {
            var dialog = new WarningDialog(kind, message, waitForResponse);
            if (Application.Current.MainWindow is { IsVisible: true } owner && !ReferenceEquals(owner, dialog))
            {
                dialog.Owner = owner;
            }

            if (waitForResponse)
            {
                return dialog.ShowDialog();
            }

            dialog.Show();
            return null;
        });
    }

    public bool? ShowDialog(WarningWindowKind kind, bool waitForResponse, string index, params object[] args)
    {
        return Application.Current.Dispatcher.Invoke(() => ShowDialogString(kind, waitForResponse, Format(index, args)));
    }

    public void AddSnackbarMessage(string index, params object[] args)
    {
        Application.Current.Dispatcher.Invoke(() => _snackbar?.MessageQueue?.Enqueue(Format(index, args)));
    }

    public void AddSnackbarMessage(TimeSpan duration, string index, params object[] args)
    {
        Application.Current.Dispatcher.Invoke(() => _snackbar?.MessageQueue?.Enqueue(Format(index, args), duration));
    }

    public void SetSnackbar(Snackbar snackbar)
    {
        _snackbar = snackbar;
    }

    /// <summary>
    /// The string resource named index, filled with args; the index itself when there is no such
    /// resource. Called on the UI thread.
    /// </summary>
    private static string Format(string index, object[] args)
    {
        var text = Application.Current.TryFindResource(index) as string ?? index;
        return args.Length == 0 ? text : string.Format(text, args);
    }
}
