/*
 * Code-behind for the job list, whose DataContext must be a DataBlockTableViewModel. Each row
 * button reads its row object from the button's own DataContext and passes it to a view-model
 * method. The click does nothing when that context is not of the expected type. The download
 * buttons first ask for a zip path and stop if the dialog is cancelled. Select-series opens a
 * modal dialog for the newest history entry and refreshes the list once that dialog closes.
 */
using System.Windows;
using Ookii.Dialogs.Wpf;
using Rentenia.Models.Data;
using Rentenia.ViewModels;
using Rentenia.Views.Utility;

namespace Rentenia.Views.Controls;

/// <summary>
/// The job list of a DataBlockTableViewModel with its row actions and paging.
/// </summary>
public partial class DataBlockTableControl
{
    public DataBlockTableControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A hard cast, so every handler fails if the DataContext is not a DataBlockTableViewModel when
    /// a button is clicked.
    /// </summary>
    private DataBlockTableViewModel ViewModel => (DataBlockTableViewModel)DataContext;

    private async void OpenButtonClick(object sender, RoutedEventArgs e)
    {
        if (ViewUtility.GetDataContextFromSender<ServerJobData>(sender) is { } data)
            await ViewModel.LoadData(data);
    }

    private async void CancelButtonClick(object sender, RoutedEventArgs e)
    {
        if (ViewUtility.GetDataContextFromSender<ServerJobData>(sender) is not { } data) return;
        await ViewModel.CancelData(data);
        // The row is marked canceled only after CancelData completes, without waiting for a
        // refresh.
        data.SetJobCanceled();
    }

    private async void SelectSeriesButtonClick(object sender, RoutedEventArgs e)
    {
        // The waiting job is the newest run; Key would prefer a finished one.
        if (ViewUtility.GetDataContextFromSender<ServerJobData>(sender)?.HistoryList?.FirstOrDefault()?.Key is not { } key) return;
        // ShowDialog blocks until the dialog closes, so Refresh runs whether the series were sent
        // or the dialog was abandoned.
        new SelectSeriesDialog(key) { Owner = Window.GetWindow(this) }.ShowDialog();
        await ViewModel.Refresh();
    }

    private async void DownloadArchiveButtonClick(object sender, RoutedEventArgs e)
    {
        // The suggested name comes from the job key: key "abc" gives "abc.zip" here and
        // "abc_sorted.zip" for the sorted download.
        if (ViewUtility.GetDataContextFromSender<ServerJobData>(sender) is { } data && AskSavePath(data.Key + ".zip") is { } path)
            await ViewModel.DownloadArchive(data, path, CancellationToken.None);
    }

    private async void DownloadSortedButtonClick(object sender, RoutedEventArgs e)
    {
        if (ViewUtility.GetDataContextFromSender<ServerJobData>(sender) is { } data && AskSavePath(data.Key + "_sorted.zip") is { } path)
            await ViewModel.DownloadSorted(data, path, CancellationToken.None);
    }

    private async void DeleteButtonClick(object sender, RoutedEventArgs e)
    {
        if (ViewUtility.GetDataContextFromSender<ServerJobData>(sender) is { } data)
            await ViewModel.DeleteData(data, CancellationToken.None);
    }

    private async void DeleteHistoryButtonClick(object sender, RoutedEventArgs e)
    {
        // History rows carry a DataHistory rather than a ServerJobData, so this handler casts to a
        // different type from the others.
        if (ViewUtility.GetDataContextFromSender<DataHistory>(sender) is { } history)
            await ViewModel.DeleteHistory(history, CancellationToken.None);
    }

    private static string? AskSavePath(string fileName)
    {
        var dialog = new VistaSaveFileDialog { FileName = fileName, Filter = "Zip|*.zip", DefaultExt = ".zip" };
        // ShowDialog returns a nullable bool, and only true yields a path; cancelling gives null,
        // and the caller then does nothing.
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }
}
