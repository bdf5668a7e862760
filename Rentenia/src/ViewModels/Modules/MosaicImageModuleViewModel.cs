/*
 * Module view model that shows a mosaic image together with a colour bar. LoadDataAsync does
 * nothing unless a data block is currently displayed and the config is a TileModuleConfig. It then
 * loads the colour bar with the config's range and unit. Finally it loads the bitmap from the
 * config's mosaic path, combined with the block's result path, and assigns it to
 * CurrentMosaicImage so bound views update.
 */
using System.IO;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;

namespace Rentenia.ViewModels.Modules;

public partial class MosaicImageModuleViewModel : ModuleViewModelBase
{
    private readonly IDataBlockLoader _dataBlockLoader;

    public MosaicImageModuleViewModel(IDataBlockLoader dataBlockLoader)
    {
        _dataBlockLoader = dataBlockLoader;
    }

    public ColorBarControlViewModel ColorBarControlViewModel { get; set; }
    [ObservableProperty] private BitmapImage _currentMosaicImage;

    public override async Task LoadDataAsync(ModuleConfigBase info, CancellationToken cancellationToken = default)
    {
        if (_dataBlockLoader.CurrentDisplayingDataBlock == null)
        {
            return;
        }

        if (info is not TileModuleConfig config)
        {
            return;
        }

        // ColorBarControlViewModel is an ordinary property and raises no change notification. A
        // view that binds to it before this point keeps the old value.
        ColorBarControlViewModel = ServiceProviderFactory.GetOrCreate<ColorBarControlViewModel>();
        ColorBarControlViewModel.LoadData(true, config.Range, config.Unit);

        CurrentMosaicImage =
            await RenteniaUtility.LoadBitmapAsync(Path.Combine(_dataBlockLoader.CurrentDisplayingDataBlock.ResultPath,
                config.MosaicFilePath));
    }
}
