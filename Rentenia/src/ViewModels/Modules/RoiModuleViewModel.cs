/*
 * ROI module view model. LoadDataAsync reads a JSON description from the displayed data block's
 * result folder. It creates the viewer, mosaic, analysis and navigation child view models, and
 * registers legend entries under ImageId. It then sends RoiTabChangedMessage and, if a region is
 * selected, loads the axial viewer. Region selections arrive as RoiTabChangedRegionMessage and are
 * loaded one after another on background tasks. Each one fills the main viewer and the mosaic,
 * then the analysis panel on the UI thread, then moves the viewer to a slice. Dispose releases the
 * viewers and the analysis view model and unregisters from the messenger.
 */
using System.IO;
using System.Text.Json;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.Logging;
using Rentenia.Views.Controls.Components;

namespace Rentenia.ViewModels.Modules;

public partial class RoiModuleViewModel : ModuleViewModelBase, IRecipient<RoiTabChangedRegionMessage>
{
    private readonly ILogger _logger;
    private readonly IDataBlockLoader _dataBlockLoader;
    private readonly IConfigService _configService;

    /// <summary>
    /// These four fields are filled by LoadDataAsync and read by InitDataBySelectRegion, so a
    /// region message is only served once a load has reached that point.
    /// </summary>
    private Dictionary<string, RegionGroupData> _regionGroups;
    private Dictionary<string, LegendData> _legendDictionary;
    private string _backgroundDcmFilePath;
    private string _backgroundPngFilePath;
    /// <summary>
    /// Starts as a completed task, so the first region selection runs without waiting. Each later
    /// selection chains onto the task stored here.
    /// </summary>
    private Task _regionLoad = Task.CompletedTask;

    public RoiModuleViewModel(ILogger logger, IDataBlockLoader dataBlockLoader, IRoiLegendManager roiLegendManager,
        IConfigService configService)
    {
        _logger = logger;
        _dataBlockLoader = dataBlockLoader;
        _configService = configService;
        RoiLegendManager = roiLegendManager;
    }

    public ImageRotationViewerBorderlessControlViewModel ImageRotationViewerBorderless { get; private set; }
    public ImageRotationViewerBorderlessControlViewModel AxialImageRotationViewerBorderless { get; set; }
    public MosaicImageControlViewModel MosaicImageControlViewModel { get; set; }
    public IRoiLegendManager RoiLegendManager { get; set; }
    public ScrollChipBarControlViewModel ScrollChipBarControlViewModel { get; set; }
    public RoiAnalysisControlViewModel RoiAnalysisControlViewModel { get; set; }
    [ObservableProperty] private int _groupColumns;

    public override async Task LoadDataAsync(ModuleConfigBase info, CancellationToken cancellationToken = new())
    {
        if (_dataBlockLoader.CurrentDisplayingDataBlock == null)
        {
            return;
        }

        if (info is not RoiModuleConfig config)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(config.JsonFilePath))
        {
            return;
        }

        var resultPath = _dataBlockLoader.CurrentDisplayingDataBlock.ResultPath;

        // Registration comes before the JSON is read and before the child view models exist. A
        // region message that arrives in that window reaches Receive while the fields it uses may
        // still be unset; the resulting failure is logged there.
        WeakReferenceMessenger.Default.Register(this);
        var options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
        // Property names are matched without regard to case. The file is read using the
        // cancellation token, but deserialising is not cancellable.
        var roiDataJson =
            JsonSerializer.Deserialize<RoiDataJson>(
                await File.ReadAllTextAsync(Path.Combine(resultPath, config.JsonFilePath), cancellationToken),
                options);

        _regionGroups = roiDataJson.RegionGroups;

        // Legend ids must be unique, because ToDictionary throws on a duplicate key.
        _legendDictionary = roiDataJson.Legend.ToDictionary(x => x.Id, x => x);

        _backgroundDcmFilePath = roiDataJson.BackgroundDcmFilePath;
        _backgroundPngFilePath = roiDataJson.BackgroundPngFilePath;

        // Two separate viewer instances are created from the same result path and image id. One
        // shows the selected region, the other the axial image.
        ImageRotationViewerBorderless =
            ServiceProviderFactory.Create<ImageRotationViewerBorderlessControlViewModel>(resultPath, ImageId);
        AxialImageRotationViewerBorderless =
            ServiceProviderFactory.Create<ImageRotationViewerBorderlessControlViewModel>(resultPath, ImageId);

        MosaicImageControlViewModel = ServiceProviderFactory.Create<MosaicImageControlViewModel>(resultPath);

        // The analysis and navigation view models come from GetOrCreate with no arguments, unlike
        // the ones above, which are created with the result path.
        RoiAnalysisControlViewModel = ServiceProviderFactory.GetOrCreate<RoiAnalysisControlViewModel>();

        ScrollChipBarControlViewModel = ServiceProviderFactory.GetOrCreate<ScrollChipBarControlViewModel>();
        ScrollChipBarControlViewModel.InitData(roiDataJson.Navigation);

        foreach (var legendData in roiDataJson.Legend)
        {
            RoiLegendManager.AddItem(ImageId, legendData.Id, legendData.Name, legendData.Condition,
                legendData.Color);
        }

        WeakReferenceMessenger.Default.Send(new RoiTabChangedMessage(ImageId));
        // With no selected navigation item the method ends here, and the axial viewer is left
        // unloaded.
        if (ScrollChipBarControlViewModel.SelectedItem == null)
        {
            return;
        }


        // A key with no matching axial config leaves the axial viewer empty without raising an
        // error.
        var axialConfig = _configService.GetAxialConfigByKey(roiDataJson.AxialImageKey);
        if (axialConfig != null)
        {
            await AxialImageRotationViewerBorderless.LoadDataAsync(axialConfig);
        }
    }

    /// <summary>
    /// Message values that are not NavigationBarData are ignored.
    /// </summary>
    public void Receive(RoiTabChangedRegionMessage message)
    {
        if (message.Value is NavigationBarData selectedRegion)
        {
            // Runs off the UI thread after the previous region's load, so the last region selected
            // is the one shown; a failed load is logged.
            var previousLoad = _regionLoad;
            _regionLoad = Task.Run(async () =>
            {
                await previousLoad;
                try
                {
                    await InitDataBySelectRegion(selectedRegion);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "failed to load roi module " + selectedRegion.Id);
                }
            });
        }
    }

    /// <summary>
    /// An unknown region id throws KeyNotFoundException here, which Receive logs. The viewer and
    /// mosaic loads run at the same time, and the analysis panel is only filled after both have
    /// finished.
    /// </summary>
    private async Task InitDataBySelectRegion(NavigationBarData selectedRegion)
    {
        var region = _regionGroups[selectedRegion.Id];
        await Task.WhenAll(
            ImageRotationViewerBorderless.LoadDataAsync(region, _backgroundDcmFilePath),
            MosaicImageControlViewModel.LoadData(region.PngFilePath, _backgroundPngFilePath));


        // This method runs on a thread-pool task, so the analysis update is marshalled to the UI
        // thread and waits until that update is done.
        Application.Current.Dispatcher.Invoke(() =>
        {
            RoiAnalysisControlViewModel.LoadData(region.Regions, _legendDictionary);
        });
        // With a mask jump index the viewer is sent one past it, otherwise to the middle of the
        // 1-based slices, e.g. MaxIndex 40 gives 20 and 1 gives 1.
        WeakReferenceMessenger.Default.Send(ImageRotationViewerBorderless.RegionImageSeries.MaskJumpToIndex.HasValue
            ? new ImageRotationViewerIndexChangeMessage(ImageId,
                ImageRotationViewerBorderless.RegionImageSeries.MaskJumpToIndex.Value + 1)
            : new ImageRotationViewerIndexChangeMessage(ImageId, (ImageRotationViewerBorderless.MaxIndex + 1) / 2));

        _logger.LogInformation("load roi module " + selectedRegion.Id);
    }

    /// <summary>
    /// Unregistering from WeakReferenceMessenger stops further region messages. A region load
    /// already running on _regionLoad is not cancelled.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        ImageRotationViewerBorderless?.Dispose();
        AxialImageRotationViewerBorderless?.Dispose();
        RoiAnalysisControlViewModel?.Dispose();
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }
}
