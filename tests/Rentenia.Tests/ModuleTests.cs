using Microsoft.Extensions.DependencyInjection;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels.Modules;

namespace Rentenia.Tests;

/// <summary>
/// IxmeZo's module screens below their views: additional_info.json of a result folder made here,
/// read by the data block loader into the config service, and modules built by the module manager
/// through the module factory as ServiceProviderFactory registers them. The module view models
/// load their images and titles through WPF, so the manager is tested with a ROI module that has
/// no region file. In the collection of the tests that also replace the static service provider.
/// </summary>
[Collection("Server")]
public class ModuleTests : IDisposable
{
    private readonly string _result = Directory.CreateTempSubdirectory("rentenia-modules").FullName;

    public ModuleTests()
    {
        ServiceProviderFactory.LogFolder = Path.Combine(_result, "log");
        ServiceProviderFactory.Init(_ => { });
    }

    public void Dispose() => Directory.Delete(_result, true);

    private void Write(string path, string json)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_result, path))!);
        File.WriteAllText(Path.Combine(_result, path), json);
    }

    private Task LoadResult()
    {
        Write("additional_info.json", """
            {
              "ScanInfo": { "PatientName": "Doe^Jane", "PatientId": "P1", "PatientSex": "F", "PatientAge": "060Y", "StudyDate": "20240301" },
              "Menu": [ { "id": "roi", "Children": [ { "id": "Infarct", "module_ref": "roi_Infarct" } ] } ],
              "Modules": {
                "atlas_CBF": { "type": "atlas", "atlas_table_list": ["AnImage_ASPECTS"], "atlas_table_file_path": "atlas/{{x}}/CBF.json", "mosaic_file_path": "cbf.png", "Range": [0, 80], "Unit": "ml/100g/min" },
                "tile_T1": { "type": "tile", "file_path": "t1.png" },
                "roi_Infarct": { "type": "roi" },
                "volume_Lobes": { "type": "atlas_volume", "atlas_table_list": ["AnImage_BrainLobes"], "atlas_table_file_path": "volume/{{x}}.json" }
              },
              "AxialImages": [ { "id": "axial_ADC", "is_gray": true, "image_file_path": "adc.dcm" } ]
            }
            """);
        return LoopbackServer.Get<IDataBlockLoader>().LoadData(new DataBlock(_result) { ResultPath = _result });
    }

    [Fact]
    public async Task ConfigServiceReadsEveryModuleKindOfTheResult()
    {
        await LoadResult();
        var config = LoopbackServer.Get<IConfigService>();

        var atlas = Assert.IsType<AtlasModuleConfig>(config.GetModuleConfig("atlas_CBF"));
        Assert.Equal(("CBF", "cbf.png", 80f, "ml/100g/min"), (atlas.ModuleKey, atlas.MosaicFilePath, atlas.Range[1], atlas.Unit));
        Assert.Equal("t1.png", Assert.IsType<TileModuleConfig>(config.GetModuleConfig("tile_T1")).MosaicFilePath);
        Assert.IsType<RoiModuleConfig>(config.GetModuleConfig("roi_Infarct"));
        Assert.Equal(["AnImage_BrainLobes"], Assert.IsType<AtlasVolumeModuleConfig>(config.GetModuleConfig("volume_Lobes")).PerfusionTables);
        Assert.Equal("roi_Infarct", config.GetConfig().Menu.Single().Children.Single().ModuleRef);
        Assert.True(config.GetAxialConfigByKey("axial_ADC")!.IsGray);
        Assert.Throws<KeyNotFoundException>(() => config.GetModuleConfig("roi_Missing"));
    }

    [Fact]
    public async Task ManagerKeepsTheLoadedModuleUntilANewResultLoads()
    {
        await LoadResult();
        var manager = LoopbackServer.Get<IModuleManager>();

        var module = await manager.GetOrLoadModuleAsync("roi_Infarct");
        Assert.IsType<RoiModuleViewModel>(module);
        Assert.Same(module, await manager.GetOrLoadModuleAsync("roi_Infarct"));

        // The next result's config (a second load through the loader would clear the legend, in WPF).
        var config = LoopbackServer.Get<IConfigService>();
        config.SetConfig(config.GetConfig() with { Modules = new() { ["roi_Infarct"] = new RoiModuleConfig() } });
        Assert.NotSame(module, await manager.GetOrLoadModuleAsync("roi_Infarct"));
    }
}