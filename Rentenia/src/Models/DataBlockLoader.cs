/*
 * Turns a result folder into the displayed data. LoadData clears the per-load shared entries,
 * parses additional_info.json and hands it to the config, patient info and ROI legends, then
 * awaits every module's LoadData, starting the deferred list only after the first list has
 * finished. Modules pass data to each other through a string-keyed dictionary, and only keys
 * starting with structureImageSeries survive between loads. LoadServerData first downloads a job
 * by its key through the server handler. Loading status messages bracket each load, and a failure
 * is logged and shown as a warning instead of being thrown.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.ViewModels;
using Rentenia.Views.Utility;

namespace Rentenia.Models;

/// <summary>
/// Loads a processed result into every registered module. The result folder's additional_info.json
/// becomes the shared "additionalInfo", the config and the patient info; modules added as deferred
/// load after the others, since they read what the others shared.
/// </summary>
public class DataBlockLoader : ObservableObject, IDataBlockLoader
{
    public const string AdditionalInfoFileName = "additional_info.json";

    /// <summary>
    /// These copy the shared serializer options and add case-insensitive matching, so property
    /// names match whatever their letter case.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(UtilityExtensions.JsonSerializerOptions)
    {
        PropertyNameCaseInsensitive = true
    };

    private readonly ILogger _logger;
    private readonly IServerHandler _serverHandler;
    private readonly IWarningSystem _warningSystem;
    private readonly IPatientInfoManager _patientInfoManager;
    private readonly IConfigService _configService;
    private readonly IRoiLegendManager _roiLegendManager;
    private readonly List<IRenteniaModuleViewModel> _modules = [];
    private readonly List<IRenteniaModuleViewModel> _deferredModules = [];
    /// <summary>
    /// The dictionary is concurrent because the modules of one list load in parallel and may read
    /// and write it at the same time.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _sharedData = new();
    private DataBlock? _currentDisplayingDataBlock;
    /// <summary>
    /// This stays true until the first load succeeds. A failed load leaves it as it was.
    /// </summary>
    private bool _placeholderVisible = true;

    public DataBlockLoader(ILogger logger, IServerHandler serverHandler, IWarningSystem warningSystem,
        IPatientInfoManager patientInfoManager, IConfigService configService, IRoiLegendManager roiLegendManager)
    {
        _logger = logger;
        _serverHandler = serverHandler;
        _warningSystem = warningSystem;
        _patientInfoManager = patientInfoManager;
        _configService = configService;
        _roiLegendManager = roiLegendManager;
    }

    public DataBlock? CurrentDisplayingDataBlock
    {
        get => _currentDisplayingDataBlock;
        private set => SetProperty(ref _currentDisplayingDataBlock, value);
    }

    public bool PlaceholderVisible
    {
        get => _placeholderVisible;
        private set => SetProperty(ref _placeholderVisible, value);
    }

    public void UpdatePlaceholderVisible(bool visible) => PlaceholderVisible = visible;

    public void AddViewModel(IRenteniaModuleViewModel module) => _modules.Add(module);

    public void AddDeferredLoadingModuleViewModel(IRenteniaModuleViewModel module) => _deferredModules.Add(module);

    /// <summary>
    /// Modules added after this call take no part in Init.
    /// </summary>
    public void Init()
    {
        foreach (var module in _modules.Concat(_deferredModules))
        {
            module.Init();
        }
    }

    public async Task LoadServerData(ServerJobData data)
    {
        // A job without a key has nothing to download, so the call returns without a warning.
        if (string.IsNullOrEmpty(data.Key))
        {
            return;
        }

        var dataBlock = new DataBlock(string.Empty) { Key = data.Key };
        var (success, errorKey) = await _serverHandler.DownloadData(dataBlock);
        if (!success)
        {
            // The errorKey is the text key of the warning. The previous result stays on display.
            _warningSystem.ShowDialog(WarningWindowKind.Warning, false, errorKey);
            return;
        }

        await LoadData(dataBlock);
    }

    public async Task LoadData(DataBlock dataBlock)
    {
        WeakReferenceMessenger.Default.Send(new LoadingStatusMessage(true, "DataLoading"));
        try
        {
            // The structure series are cached by path across loads; everything else is per load.
            foreach (var key in _sharedData.Keys.Where(k => !k.StartsWith("structureImageSeries")))
            {
                // Keys returns a snapshot, so entries can be removed while looping over it.
                _sharedData.TryRemove(key, out _);
            }

            var json = await File.ReadAllTextAsync(Path.Combine(dataBlock.ResultPath, AdditionalInfoFileName));
            // A file holding only null deserialises to null. It is turned into an error that is
            // caught below like any other.
            var additionalInfo = JsonSerializer.Deserialize<AdditionalInfoJson>(json, JsonOptions)
                                 ?? throw new InvalidDataException(AdditionalInfoFileName + " is empty");
            SaveSharedData("additionalInfo", additionalInfo);
            _configService.SetConfig(additionalInfo);
            _patientInfoManager.Init(additionalInfo);
            // Before the first result there are no legends to drop.
            if (CurrentDisplayingDataBlock is not null) _roiLegendManager.Clear();
            // This is set before the modules load so they can read it. If a module then fails, it
            // already points at the new block.
            CurrentDisplayingDataBlock = dataBlock;

            // Modules within one list run concurrently, and the deferred list starts only after
            // every module of this list has finished.
            await Task.WhenAll(_modules.Select(module => module.LoadData(dataBlock)));
            await Task.WhenAll(_deferredModules.Select(module => module.LoadData(dataBlock)));

            PlaceholderVisible = false;
            WeakReferenceMessenger.Default.Send(new DataLoadedMessage());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error loading {path}", dataBlock.ResultPath);
            // Every failure in the steps above ends here, so callers of LoadData never receive an
            // exception.
            _warningSystem.ShowDialog(WarningWindowKind.Warning, false, "InvalidDataError");
        }
        finally
        {
            WeakReferenceMessenger.Default.Send(new LoadingStatusMessage(false, string.Empty));
        }
    }

    /// <summary>
    /// A missing key throws KeyNotFoundException and a wrong T throws InvalidCastException. Use
    /// SharedDataContainsKey first when the entry is optional.
    /// </summary>
    public T GetSharedData<T>(string key) => (T)_sharedData[key];

    public void SaveSharedData(string key, object data) => _sharedData[key] = data;

    public bool SharedDataContainsKey(string key) => _sharedData.ContainsKey(key);
}
