using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;

namespace Rentenia.ViewModels;

/// <summary>
/// The ROIs of one roi/*.json file, in groups. On each load it adds its groups to the legend of its
/// tab, adds its ROIs to the shared "roiCollection" under RoiTabId for the mosaics, and tells the
/// viewers through MaskChangedMessage, who then take the lists from there.
/// </summary>
public class RoiSummaryControlViewModel : ObservableObject, IRenteniaModuleViewModel
{
    public const string RoiCollectionKey = "roiCollection";

    /// <summary>
    /// Held while the shared "roiCollection" is created, added to or read.
    /// </summary>
    internal static readonly object RoiCollectionLock = new();

    private readonly ILogger _logger;
    private readonly IRoiLegendManager _roiLegendManager;
    private readonly IDataBlockLoader _dataBlockLoader;
    private bool _visible = true;

    public RoiSummaryControlViewModel(ILogger logger, IRoiLegendManager roiLegendManager)
    {
        _logger = logger;
        _roiLegendManager = roiLegendManager;
        // The subclasses fix the constructor's parameters, so the loader comes from the provider.
        _dataBlockLoader = ServiceProviderFactory.ServiceProvider.GetRequiredService<IDataBlockLoader>();
    }

    /// <summary>
    /// The tab index of each RoiTabId, set by the app's control view model; tab 0 is the perfusion
    /// grid. A summary whose RoiTabId has no index adds no legend items.
    /// </summary>
    public static Dictionary<string, int>? RoiTabIdToTabIndexDictionary { get; set; }

    /// <summary>
    /// The JSON file, relative to the result folder.
    /// </summary>
    public string LoadPath { get; set; } = string.Empty;

    public string RoiTabId { get; set; } = string.Empty;

    /// <summary>
    /// The file covers both sides rather than one.
    /// </summary>
    public bool IsTwoSided { get; set; }

    /// <summary>
    /// The file's Visible, true when it gives none; false when the file is missing.
    /// </summary>
    public bool Visible
    {
        get => _visible;
        private set => SetProperty(ref _visible, value);
    }

    public ObservableCollection<RoiExpanderGroupControlViewModel> Groups { get; } = [];

    protected RoiExpanderGroupControlViewModel? SelectedIsCRoiExpanderGroupViewModel => GetSelectedRoiExpanderGroupControlViewModel("IsC");

    protected RoiExpanderGroupControlViewModel? SelectedIsPRoiExpanderGroupViewModel => GetSelectedRoiExpanderGroupControlViewModel("IsP");

    protected RoiExpanderGroupControlViewModel? GetSelectedRoiExpanderGroupControlViewModel(string groupId) =>
        Groups.FirstOrDefault(group => group.Id == groupId);

    public void Init()
    {
    }

    public async Task LoadData(DataBlock dataBlock)
    {
        Groups.Clear();
        var path = Path.Combine(dataBlock.ResultPath, LoadPath);
        var exists = File.Exists(path);
        if (!exists)
            _logger.LogWarning("No roi summary at {path}", path);
        var summary = exists
            ? JsonSerializer.Deserialize<RoiSummaryDataJson>(await File.ReadAllTextAsync(path), UtilityExtensions.JsonSerializerOptions)
            : default;
        Visible = exists && (summary.Visible ?? true);

        foreach (var group in summary.Groups ?? [])
        {
            var groupViewModel = new RoiExpanderGroupControlViewModel(group);
            foreach (var roi in groupViewModel.RoiViewModelCollection.Items)
                await roi.LoadData(dataBlock.ResultPath);
            // A check change anywhere in the group recomputes the summary's figures.
            groupViewModel.RoiViewModelCollection.PropertyChanged += (_, _) => UpdateDiagnosis();
            Groups.Add(groupViewModel);
        }

        ShareRois();
        if (RoiTabIdToTabIndexDictionary?.TryGetValue(RoiTabId, out var tabIndex) == true)
        {
            foreach (var group in summary.Groups ?? [])
                AddLegendItem(tabIndex, group);
        }
        WeakReferenceMessenger.Default.Send(new MaskChangedMessage());
        UpdateDiagnosis();
    }

    /// <summary>
    /// Creates the shared "roiCollection" if this load has none yet. The tab gets its bag even
    /// without ROIs, so a viewer shows no ROIs on it rather than another tab's.
    /// </summary>
    private void ShareRois()
    {
        lock (RoiCollectionLock)
        {
            if (!_dataBlockLoader.SharedDataContainsKey(RoiCollectionKey))
                _dataBlockLoader.SaveSharedData(RoiCollectionKey, new Dictionary<string, ConcurrentBag<RoiExpanderControlViewModel>>());
            var roiCollection = _dataBlockLoader.GetSharedData<Dictionary<string, ConcurrentBag<RoiExpanderControlViewModel>>>(RoiCollectionKey);
            if (!roiCollection.ContainsKey(RoiTabId))
                roiCollection[RoiTabId] = [];
            foreach (var roi in Groups.SelectMany(group => group.RoiViewModelCollection.Items))
                roiCollection.AddToCollectionWithKey(RoiTabId, roi);
        }
    }

    private void AddLegendItem(int tabIndex, RoiGroup group)
    {
        var color = string.IsNullOrEmpty(group.Color) ? Colors.Transparent : (Color)ColorConverter.ConvertFromString(group.Color);
        _roiLegendManager.AddItem(tabIndex, group.Id ?? string.Empty, group.Name ?? string.Empty, group.FullName ?? string.Empty, color);
    }

    /// <summary>
    /// Runs after each load and each check change.
    /// </summary>
    protected virtual void UpdateDiagnosis()
    {
    }

    /// <summary>
    /// One report item per ROI, named and keyed by the ROI's name, checked as on screen.
    /// </summary>
    public IEnumerable<ReportModuleItemViewModel> GenerateReportModuleList()
    {
        return Groups.SelectMany(group => group.RoiViewModelCollection.Items)
            .Select(roi => new ReportModuleItemViewModel(roi.Name, roi.Name, roi.IsChecked))
            .ToList();
    }
}
