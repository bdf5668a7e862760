/*
 * Loads the series groups of one job from the server and lets the user check series to send back.
 * Loading starts in the constructor without being awaited, so SeriesGroupList begins empty and
 * fills as each group arrives. If the server returns no groups, a non-blocking warning is shown
 * and OnRequestClose is raised so the window can close itself. SelectSeries gathers the checked
 * series across all groups and sends their UIDs. It stops with a modal warning when none is
 * checked, and otherwise shows the server's message as info or as a warning, depending on success.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Rentenia.Models.Data;
using Rentenia.ViewModels.Utility;
using Rentenia.Views.Utility;

namespace Rentenia.ViewModels;

/// <summary>
/// The series of a job that waits for a choice, grouped as the server groups them. The checked
/// series are sent to the server, which then starts the job.
/// </summary>
public class SelectSeriesWindowViewModel : ObservableObject
{
    /// <summary>
    /// The job key, used both to fetch the groups and to send the chosen series.
    /// </summary>
    private readonly string _key;
    private readonly IServerHandler _serverHandler;
    private readonly IWarningSystem _warningSystem;
    private readonly ILogger _logger;

    /// <summary>
    /// Raised when the server offers nothing to choose from.
    /// </summary>
    public event EventHandler? OnRequestClose;

    public ObservableCollection<SeriesGroupViewModel> SeriesGroupList { get; } = [];

    public SelectSeriesWindowViewModel(string key, IServerHandler serverHandler, IWarningSystem warningSystem, ILogger logger)
    {
        _key = key;
        _serverHandler = serverHandler;
        _warningSystem = warningSystem;
        _logger = logger;
        // The returned task is discarded, so the constructor returns before any group is added.
        _ = LoadSeriesGroupList();
    }

    private async Task LoadSeriesGroupList()
    {
        foreach (var group in await _serverHandler.GetSeriesGroupList(_key))
        {
            var groupViewModel = new SeriesGroupViewModel(group.Name);
            // A group whose Series is null becomes an empty group instead of throwing, and it is
            // still added.
            groupViewModel.AddRange((group.Series ?? []).Select(series => new SeriesItemViewModel(series.Uid, series.SeriesDescription)));
            SeriesGroupList.Add(groupViewModel);
        }

        // This counts groups, not series. For example, if the server returns one group with null
        // Series, the count is 1, so no warning is shown and the window stays open with nothing to
        // check.
        if (SeriesGroupList.Count == 0)
        {
            // With waitForResponse false the dialog does not block, so the close request follows
            // at once.
            _warningSystem.ShowDialog(WarningWindowKind.Warning, false, "NoSeriesToSelectError");
            OnRequestClose?.Invoke(this, EventArgs.Empty);
        }
    }

    public async Task SelectSeries()
    {
        // The UIDs come in group order, then in item order within each group.
        var series = SeriesGroupList.SelectMany(group => group.Items).Where(item => item.IsChecked)
            .Select(item => item.Uid).ToList();
        if (series.Count == 0)
        {
            _warningSystem.ShowDialog(WarningWindowKind.Warning, true, "NoSeriesSelectedError");
            return;
        }

        _logger.LogInformation("Selecting {count} series of {key}", series.Count, _key);
        var (success, message) = await _serverHandler.SelectSeries(_key, series);
        // The server's message is passed where the other calls pass a string key.
        _warningSystem.ShowDialog(success ? WarningWindowKind.Info : WarningWindowKind.Warning, false, message);
    }
}

public class SeriesGroupViewModel(string name) : SelectableObservableCollection<SeriesItemViewModel>
{
    public string Name { get; } = name;
}

public class SeriesItemViewModel(string uid, string seriesDescription) : ObservableObject, ISelectableItem
{
    private bool _isChecked;

    public string Uid { get; } = uid;

    public string SeriesDescription { get; } = seriesDescription;

    /// <summary>
    /// SetProperty raises the change notification only when the value actually differs.
    /// </summary>
    public bool IsChecked { get => _isChecked; set => SetProperty(ref _isChecked, value); }
}
