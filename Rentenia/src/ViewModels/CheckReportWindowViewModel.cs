/*
 * Drives a report window for the data block currently on display: it lists that block's reports
 * from the server and lets the user delete, download or push one. Each operation reads the block
 * key from the data block loader and does nothing when no block is shown. Delete and download end
 * by reloading the list through Refresh. The Processing flag is raised for the length of each
 * operation, and the logout and idle-tick handlers read it to keep the window open and reset idle
 * time while work runs.
 */
using System.Collections.ObjectModel;
using Rentenia.Models;
using Rentenia.Models.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Rentenia.Utility;
using Ookii.Dialogs.Wpf;
using System.Diagnostics;
using Rentenia.Properties;
using Application = System.Windows.Application;
using Rentenia.Views.Utility;

namespace Rentenia.ViewModels;
public class CheckReportWindowViewModel : ObservableObject, IRecipient<LogoutMessage>, IRecipient<IdleTimerTickMessage>
{
    public event EventHandler? OnRequestClose;
    public IPatientInfoManager PatientInfoManager { get; }

    private bool _processing;

    public bool Processing
    {
        get => _processing;
        private set => SetProperty(ref _processing, value);
    }

    private readonly IServerHandler _serverHandler;
    private readonly ILogger _logger;
    private readonly IDataBlockLoader _dataBlockLoader;
    private readonly IWarningSystem _warningSystem;

    public ObservableCollection<ReportItem> ReportList { get; } = new();

    private CancellationTokenSource _cancellationTokenSource = new();
    public CheckReportWindowViewModel(IServerHandler serverHandler, ILogger logger,
        IPatientInfoManager patientInfoManager, IWarningSystem warningSystem, IDataBlockLoader dataBlockLoader)
    {
        _serverHandler = serverHandler;
        _logger = logger;
        PatientInfoManager = patientInfoManager;
        _warningSystem = warningSystem;
        _dataBlockLoader = dataBlockLoader;
        // Registers for both the logout and the idle-tick messages; Dispose removes both
        // registrations.
        WeakReferenceMessenger.Default.RegisterAll(this);
        // The first load runs on the thread pool, so construction does not wait on the server.
        Task.Run(Refresh);
    }

    private async Task Refresh()
    {
        string? key = _dataBlockLoader.CurrentDisplayingDataBlock?.Key;
        if (key is null)
        {
            return;
        }

        // Each load gets a fresh token source, so after a download cancelled through Cancel the
        // next download starts uncancelled, because DownloadReport ends with Refresh.
        _cancellationTokenSource = new CancellationTokenSource();
        var response = await _serverHandler.GetReportList(key);

        // The collection is bound to the view, so it is replaced on the UI thread; the await above
        // may resume on another thread.
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            ReportList.Clear();
            ReportList.AddRange(response);
        }));
    }

    public async Task DeleteReport(int dataId)
    {
        Processing = true;
        try
        {
            var key = _dataBlockLoader.CurrentDisplayingDataBlock?.Key;

            if (key is null)
                return;

            await _serverHandler.DeleteReport(key, dataId).ConfigureAwait(false);

            await Refresh();
        }
        finally
        {
            // The flag is cleared in finally, so it drops on an early return and when the server
            // call throws.
            Processing = false;
        }
    }

    public async Task DownloadReport(int dataId, string dialogSelectedPath)
    {
        Processing = true;
        try
        {
            string? key = _dataBlockLoader.CurrentDisplayingDataBlock?.Key;
            if (key is null)
            {
                return;
            }

            _logger.LogInformation("Exporting report to {path}", dialogSelectedPath);
            // The download gets the token of the current source, which Cancel trips.
            var (success, errorKey) = await _serverHandler
                .DownloadReport(key, dataId, dialogSelectedPath, _cancellationTokenSource.Token)
                .ConfigureAwait(false);

            if (success)
            {
                if (Settings.Default.OpenReportOnFinish)
                {
                    try
                    {
                        // Opens the saved path in the shell; a failure here is only logged, so a
                        // finished download does not turn into a warning.
                        Process.Start("explorer.exe", dialogSelectedPath);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Error opening {path}", dialogSelectedPath);
                    }
                }
            }
            else
            {
                // A failure that follows Cancel is logged, and no warning is shown to the user.
                if (_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    _logger.LogInformation("Data processing canceled");
                }
                else
                {
                    _warningSystem.ShowDialog(WarningWindowKind.Warning, true, errorKey);
                }
            }

            await Refresh();
        }
        finally
        {
            Processing = false;
        }
    }

    public async Task PushReport(int id)
    {
        Processing = true;
        try
        {
            var key = _dataBlockLoader.CurrentDisplayingDataBlock?.Key;

            if (key is null)
                return;

            var (success, response) =
                await _serverHandler.PushToPacs(key, id).ConfigureAwait(false);

            // The server's response text is shown either way, as info on success and as an error
            // otherwise.
            _warningSystem.ShowDialog(success ? WarningWindowKind.Info : WarningWindowKind.Error, false, response);
        }
        finally
        {
            Processing = false;
        }
    }

    public void Cancel()
    {
        _cancellationTokenSource.Cancel();
    }

    public void Receive(LogoutMessage message)
    {
        // While an operation runs, logout does not close the window.
        if (!Processing)
        {
            OnRequestClose?.Invoke(this, EventArgs.Empty);
        }
    }

    public void Receive(IdleTimerTickMessage message)
    {
        // Each idle tick during an operation resets the idle timer, so time spent waiting on the
        // server does not count as inactivity.
        if (Processing)
        {
            message.IdleTimer.ResetTimer();
        }
    }

    public void Dispose()
    {
        // Without this call the instance keeps receiving logout and idle messages for as long as
        // it is alive.
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }
}
