/*
 * Loads the atlas volume module's single data grid. It runs only when a data block is on display
 * and the config is an AtlasVolumeModuleConfig. It first disposes and clears any earlier child
 * view models, then creates one PerfusionDataGridControlViewModel from the block's result path and
 * ImageId. That child is added to ControlViewModels and its load is awaited before logging.
 * Dispose tears the children down before the base class.
 */
using System.Collections.ObjectModel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.VisualElements;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Rentenia.ViewModels.Modules;

public class AtlasVolumeModuleViewModel : ModuleViewModelBase
{
    private readonly ILogger logger;
    private readonly IDataBlockLoader dataBlockLoader;

    public AtlasVolumeModuleViewModel(ILogger logger, IDataBlockLoader dataBlockLoader)
    {
        this.logger = logger;
        this.dataBlockLoader = dataBlockLoader;
        ControlViewModels = [];
    }

    public ObservableCollection<ControlViewModelBase> ControlViewModels { get; }

    public override async Task LoadDataAsync(ModuleConfigBase? info, CancellationToken cancellationToken = default)
    {
        // With no block on display this returns before clearing, so the existing controls stay.
        if (dataBlockLoader.CurrentDisplayingDataBlock == null)
        {
            return;
        }

        var path = dataBlockLoader.CurrentDisplayingDataBlock.ResultPath;
        ClearControls();
        // Controls are already cleared here, so a null config or one of another type leaves the
        // collection empty.
        if (info is not AtlasVolumeModuleConfig atlasInfo)
        {
            return;
        }

        var tasks = new List<Task>();

        var control = ServiceProviderFactory.Create<PerfusionDataGridControlViewModel>([path, ImageId]);
        ControlViewModels.Add(control);
        tasks.Add(control.LoadDataAsync(atlasInfo));
        
        await Task.WhenAll(tasks);
        
        logger.LogInformation("load module " + ImageId);
    }

    public override void Dispose()
    {
        ClearControls();
        
        base.Dispose();
    }

    private void ClearControls()
    {
        foreach (var controlVm in ControlViewModels)
        {
            controlVm.Dispose();
        }
        
        ControlViewModels.Clear();
    }
}
