/*
 * Backs a table of server jobs that shows either the regular job list or, after SetSearchResult,
 * the results of a search query. Both views load the same way: fetch one page from the server
 * handler at the pager's offset, set the total item count, size the sequence column count, then
 * replace ServerJobList on the UI thread. Refresh picks the source from the view mode and the last
 * search, and every delete and every processing run end with it; downloads and cancel do not. A
 * warning is skipped when the caller's token was cancelled.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Rentenia.Properties;
using System.Collections.Generic;
using System.Threading;
using Rentenia.Models;
using Rentenia.Views.Utility;

namespace Rentenia.ViewModels;

public sealed class DataBlockTableViewModel : ObservableRecipient, IRecipient<LogoutMessage>, IRecipient<SearchQueryMessage>, IPagingControlRecipient
{
    /// <summary>
    /// Half the largest sequence count among the shown jobs, rounded up; each list load sets it.
    /// </summary>
    private int _sequenceColumnNum;
    private readonly IWarningSystem _warningSystem;
    private readonly ILogger _logger;
    private readonly IDataBlockLoader _dataBlockLoader;

    /// <summary>
    /// Condition of the last search, kept so that Refresh and paging repeat it; null until the
    /// first search.
    /// </summary>
    private SearchQueryCondition? _currentSearch;

    public int SequenceColumnNum
    {
        get => _sequenceColumnNum;
        private set => SetProperty(ref _sequenceColumnNum, value);
    }

    /// <summary>
    /// Set by SetSearchResult; it makes Refresh search and makes DeleteData delete by Id.
    /// </summary>
    private bool _isSearchResult = false;
    public PagingControlViewModel DataBlockPagingViewModel { get; }

    public ObservableCollection<ServerJobData> ServerJobList { get; } = new ObservableCollection<ServerJobData>();

    public IServerHandler ServerHandler { get; }

    public DataBlockTableViewModel(IServerHandler serverHandler, IWarningSystem warningSystem, ILogger logger, IDataBlockLoader dataBlockLoader)
    {
        // Only logout is registered here; search messages are received only in search result mode.
        WeakReferenceMessenger.Default.Register<LogoutMessage>(this);
        DataBlockPagingViewModel = ActivatorUtilities.CreateInstance<PagingControlViewModel>
        (ServiceProviderFactory.ServiceProvider);
        // Hands this instance to the pager as its recipient.
        DataBlockPagingViewModel.SetRecipient(this);
        ServerHandler = serverHandler;
        _warningSystem = warningSystem;
        _logger = logger;
        _dataBlockLoader = dataBlockLoader;
        // With the setting on, the list reloads every five seconds; no reference to the timer is
        // kept, so nothing here stops it.
        if (Settings.Default.AutoRefreshServerJobList)
        {
            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += Tick;
            timer.Interval = new TimeSpan(0, 0, 5);
            timer.Start();
            // Runs the handler once right away, so the first page does not wait five seconds.
            Tick(null, null);
        }
    }

    private void Tick(object? sender, EventArgs? e)
    {
        // The fetch runs off the UI thread; ticks do not wait for each other, so a slow server can
        // have several fetches running at once.
        // Refresh, so a search result view repeats its search instead of showing the job list.
        _ = Task.Run(Refresh);
    }

    public void SetSearchResult()
    {
        _isSearchResult = true;
        // Search messages arrive only after this registration, so search mode must be set before a
        // query is sent.
        WeakReferenceMessenger.Default.Register<SearchQueryMessage>(this);
    }

    private async Task<bool> SearchData(SearchQueryCondition condition)
    {
        // One page of the search: the page size comes from the pager constant and the offset from
        // the current page.
        var cond = new SearchQueryJson
        {
            Conditions = condition,
            Limit = PagingControlViewModel.ItemPerPage,
            Offset = DataBlockPagingViewModel.Offset
        };
        // Stored before the request, so a later Refresh repeats this condition even if this
        // request fails.
        _currentSearch = condition;

        var (jobs, itemNum) = await ServerHandler.SearchData(cond).ConfigureAwait(false);
        DataBlockPagingViewModel.SetItemNumber(itemNum);

        // Null sequences count as zero and an empty page gives 0; for example, a largest count of
        // 5 gives (1 + 5) / 2 = 3, 4 gives 2, and no jobs give 0.
        var max = jobs.Select(data => data.Sequence?.Count ?? 0).DefaultIfEmpty().Max();
        SequenceColumnNum = (1 + max) / 2;

        // The collection is bound to the view, so it is changed on the UI thread; the await above
        // does not return there.
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            ServerJobList.Clear();
            ServerJobList.AddRange(jobs);
        }));
        return true;
    }

    public async Task<bool> UpdateServerJobList()
    {
        // Same page fetch as SearchData, but over the full job list.
        var (jobs, itemNum) = await ServerHandler.CheckServerJobList(PagingControlViewModel.ItemPerPage, DataBlockPagingViewModel.Offset).ConfigureAwait(false);
        DataBlockPagingViewModel.SetItemNumber(itemNum);

        var max = jobs.Select(data => data.Sequence?.Count ?? 0).DefaultIfEmpty().Max();
        SequenceColumnNum = (1 + max) / 2;

        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            ServerJobList.Clear();
            ServerJobList.AddRange(jobs);
        }));

        // Runs after the table is filled, so this call does not delay the list.
        await ServerHandler.UpdateDongleInfo().ConfigureAwait(false);

        return true;
    }

    public Task LoadData(ServerJobData dataContext)
    {
        return _dataBlockLoader.LoadServerData(dataContext);
    }

    /// <summary>
    /// Uploads the folder and waits for its result, then shows the result and refreshes the list.
    /// A cancelled token cancels the job on the server and shows no warning.
    /// </summary>
    public async Task ProcessData(string folder, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Processing {folder}", folder);
        var dataBlock = new DataBlock(folder);
        var (success, errorKey) = await ServerHandler.ProcessData(dataBlock, cancellationToken);
        // A successful block is loaded for display straight away.
        if (success)
            await _dataBlockLoader.LoadData(dataBlock);
        else if (!cancellationToken.IsCancellationRequested)
            _warningSystem.ShowDialog(WarningWindowKind.Warning, true, errorKey);

        // Runs whatever the outcome, so the table shows the job's new state.
        await Refresh();
    }

    public Task CancelData(ServerJobData dataContext)
    {
        // The running job is the newest history entry; Key would prefer a finished one.
        var key = dataContext.HistoryList?.FirstOrDefault()?.Key;
        // With no history entry there is nothing to cancel, so a completed task is returned.
        if (key is not null)
            return ServerHandler.Cancel(key);
        return Task.CompletedTask;
    }

    public async Task DownloadArchive(ServerJobData data, string savePath, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Downloading archive to {path}", savePath);
        // Without a key the server is not called and a generic processing warning is shown.
        if (string.IsNullOrEmpty(data.Key))
        {
            _warningSystem.ShowDialog(WarningWindowKind.Warning, true, "ProcessingError");
            return;
        }

        var (success, errorKey) = await ServerHandler.DownloadArchive(data.Key, savePath, cancellationToken);
        // A failure after cancellation is silent; other failures show the server's error key.
        if (!success)
        {
            if (!cancellationToken.IsCancellationRequested)
                _warningSystem.ShowDialog(WarningWindowKind.Warning, true, errorKey);
        }
        else
        {
            // A download ends with a completion notice and, unlike a delete, with no list reload.
            _warningSystem.ShowDialog(WarningWindowKind.Info, false, "DataProcessComplete");
        }
    }

    public async Task DownloadSorted(ServerJobData data, string savePath, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Downloading sorted to {path}", savePath);

        if (string.IsNullOrEmpty(data.Key))
        {
            _warningSystem.ShowDialog(WarningWindowKind.Warning, true, "ProcessingError");
            return;
        }

        // Same flow as DownloadArchive, against the sorted download.
        var (success, errorKey) = await ServerHandler.DownloadSorted(data.Key, savePath, cancellationToken);
        if (!success)
        {
            if (!cancellationToken.IsCancellationRequested)
                _warningSystem.ShowDialog(WarningWindowKind.Warning, true, errorKey);
        }
        else
        {
            _warningSystem.ShowDialog(WarningWindowKind.Info, false, "DataProcessComplete");
        }
    }

    public void Receive(LogoutMessage message)
    {
        // Clears the shown jobs on the UI thread, then returns the pager to page 1 with no items,
        // so the table is empty after logout.
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            ServerJobList.Clear();
        }));
        DataBlockPagingViewModel.CurrentPage = 1;
        DataBlockPagingViewModel.SetItemNumber(0);
    }

    public void Receive(SearchQueryMessage message)
    {
        // Page 1 is set before the background search reads the pager's offset.
        DataBlockPagingViewModel.CurrentPage = 1;
        // The search runs on the thread pool and is not awaited, so the handler returns at once.
        _ = Task.Run(() => SearchData(message.Value));
    }

    public async Task<bool> Refresh()
    {
        // Search mode repeats the last condition; job list mode reloads the current page of the
        // job list.
        if (_isSearchResult)
        {
            // Before the first search there are no conditions, so there is nothing to list.
            if (_currentSearch is not { } search) return false;
            return await SearchData(search).ConfigureAwait(false);
        }

        return await UpdateServerJobList().ConfigureAwait(false);
    }

    public async Task DeleteData(ServerJobData data, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Deleting data {id}", data.Id);

        bool success;
        string msg;
        // Search results are deleted by data Id; job list rows are deleted through their Key,
        // which must be set.
        if (_isSearchResult)
            (success, msg) = await ServerHandler.DeleteData(data.Id, cancellationToken);
        else
            (success, msg) = await ServerHandler.DeleteHistory(data.Key!, cancellationToken);

        if (!success)
        {
            if (!cancellationToken.IsCancellationRequested)
                _warningSystem.ShowDialog(WarningWindowKind.Warning, true, msg);
        }
        else
        {
            // On success the server's message is shown as information.
            _warningSystem.ShowDialog(WarningWindowKind.Info, false, msg);
        }

        // The reload runs after success, failure and cancellation alike.
        await Refresh();
    }

    public async Task DeleteHistory(DataHistory data, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Deleting data {id}", data.Key);

        // Deletes one history entry by its key, which must not be null.
        var (success, msg) = await ServerHandler.DeleteHistory(data.Key!, cancellationToken);

        if (!success)
        {
            if (!cancellationToken.IsCancellationRequested)
                _warningSystem.ShowDialog(WarningWindowKind.Warning, true, msg);
        }
        else
        {
            _warningSystem.ShowDialog(WarningWindowKind.Info, false, msg);
        }

        await Refresh();
    }
}
