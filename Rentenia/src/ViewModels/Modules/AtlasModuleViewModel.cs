/*
 * Fills the atlas module from the loader's currently displayed data block. It builds a data grid
 * and a mosaic image view model over that block's result path and loads a colour bar with the
 * config's range and unit. It then loads the grid and the mosaic at the same time from the same
 * AtlasModuleConfig.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Rentenia.ViewModels.Modules;

public partial class AtlasModuleViewModel : ModuleViewModelBase
{
    private readonly ILogger _logger;
    private readonly IDataBlockLoader _dataBlockLoader;

    public AtlasModuleViewModel(ILogger logger, IDataBlockLoader dataBlockLoader)
    {
        _logger = logger;
        _dataBlockLoader = dataBlockLoader;
    }

    [ObservableProperty] private string _subTitle;

    [ObservableProperty] private int _gridColumns;

    public PerfusionDataGridControlViewModel DataGridControlViewModel { get; set; }
    public MosaicImageControlViewModel MosaicImageControlViewModel { get; set; }
    public ColorBarControlViewModel ColorBarControlViewModel { get; set; }

    /// <summary>
    /// Without a displayed data block, or with a config of another type, the call returns and
    /// leaves the child view models from the previous load unchanged.
    /// </summary>
    public override async Task LoadDataAsync(ModuleConfigBase info,CancellationToken cancellationToken = default)
    {
        if (_dataBlockLoader.CurrentDisplayingDataBlock == null)
        {
            return;
        }

        if (info is not AtlasModuleConfig atlasConfig)
        {
            return;
        }

        var dataBlockDirectory = _dataBlockLoader.CurrentDisplayingDataBlock.ResultPath;

        // The colour bar is obtained through GetOrCreate rather than Create, and it is left out of
        // the disposal here and in Dispose.
        this.ColorBarControlViewModel = ServiceProviderFactory.GetOrCreate<ColorBarControlViewModel>();
        // The grid and mosaic are recreated for each load, using the result path of the current
        // data block; those of an earlier load are disposed first.
        DataGridControlViewModel?.Dispose();
        MosaicImageControlViewModel?.Dispose();
        DataGridControlViewModel = ServiceProviderFactory.Create<PerfusionDataGridControlViewModel>(dataBlockDirectory,ImageId);
        this.MosaicImageControlViewModel = ServiceProviderFactory.Create<MosaicImageControlViewModel>(dataBlockDirectory);

        this.ColorBarControlViewModel.LoadData(false, atlasConfig.Range, atlasConfig.Unit);

        // The grid and mosaic load concurrently, and the log line runs only after both finish; a
        // failure in either propagates from this await before logging.
        await Task.WhenAll(
            DataGridControlViewModel.LoadData(atlasConfig),
            MosaicImageControlViewModel.LoadData(atlasConfig.MosaicFilePath)
        );

        _logger.LogInformation("load atlas module");
    }

    /// <summary>
    /// Base cleanup runs first; the null checks cover a module disposed before any successful load.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        DataGridControlViewModel?.Dispose();
        MosaicImageControlViewModel?.Dispose();
    }
}
