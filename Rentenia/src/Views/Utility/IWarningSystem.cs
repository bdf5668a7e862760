/*
 * Declares dialogs and snackbar messages for the user. ShowDialogString takes literal text, while
 * the other calls take an index with format arguments. Dialogs return a nullable bool, and
 * SetSnackbar supplies the MaterialDesign Snackbar.
 */
using MaterialDesignThemes.Wpf;

namespace Rentenia.Views.Utility;

public interface IWarningSystem
{
    bool? ShowDialogString(WarningWindowKind kind, bool waitForResponse, string message);
    bool? ShowDialog(WarningWindowKind kind, bool waitForResponse, string index, params object[] args);
    void AddSnackbarMessage(string index, params object[] args);
    void SetSnackbar(Snackbar snackbar);
    void AddSnackbarMessage(TimeSpan duration, string index, params object[] args);
}

public enum WarningWindowKind
{
    Error,
    Warning,
    Confirmation,
    Info
}
