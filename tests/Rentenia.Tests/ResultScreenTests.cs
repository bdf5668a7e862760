/*
 * Drives Astroke's result-screen view models through the data block loader, using JSON result
 * files that the tests write into a temporary folder. Each test builds its view models from the
 * static service provider, registers them with the loader, and runs Init and then LoadData on the
 * folder. The tests then check what the view models read, including the ROI collection the loader
 * shares across summaries. A constructor runs for each test, so every test gets a fresh folder and
 * a freshly initialised provider.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Astroke.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels;
using Rentenia.ViewModels.Modules;

namespace Rentenia.Tests;

/// <summary>
/// Astroke's result screen below its views: a result folder made here, loaded by the data block
/// loader into the view models as the app registers them. In the collection of the tests that also
/// replace the static service provider.
/// </summary>
[Collection("Server")]
public class ResultScreenTests : IDisposable
{
    private readonly string _result = Directory.CreateTempSubdirectory("rentenia-result").FullName;

    public ResultScreenTests()
    {
        ServiceProviderFactory.LogFolder = Path.Combine(_result, "log");
        ServiceProviderFactory.Init(_ => { });
        // Putting the background ROI name in the deselect set makes such ROIs load unchecked,
        // which is why the tests expect [true, false] for "A" and "背景".
        RoiExpanderGroupControlViewModel.DefaultDeselectRoiSet.Add("背景");
        // The two atlas entries, CBF and CBV, line up with the two parameters that the perfusion
        // grid test expects.
        Write("additional_info.json", new
        {
            ScanInfo = new ScanInfo("Doe^Jane", "P1", "F", "060Y", "20240301"),
            AtlasInfoListDict = new { CBF = new { AtlasName = "CBF" }, CBV = new { AtlasName = "CBV" } }
        });
    }

    public void Dispose() => Directory.Delete(_result, true);

    private void Write(string path, object content)
    {
        // Creates the parent folder first, because files such as "roi/..." or
        // "atlas/AnImage_ASPECTS/CBF.json" sit in subfolders that do not exist yet.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_result, path))!);
        File.WriteAllText(Path.Combine(_result, path), JsonSerializer.Serialize(content));
    }

    /// <summary>
    /// Anonymous objects are serialized by their property names, so these names are the JSON keys
    /// that the loaders read.
    /// </summary>
    private static object Group(string id, params object[] rois) => new { ID = id, Name = id, Color = "#FF0000", Regions = rois };

    private static object Roi(string name, float volume, params object[] locations) => new { Name = name, Volume = volume, Locations = locations };

    private static object Location(string name, float regionPercentage) =>
        new { Name = name, Percentage = 50, Volume = 1, RegionPercentage = regionPercentage, Weight = 1 };

    private static T Summary<T>(string file, string roiTabId) where T : RoiSummaryControlViewModel
    {
        // ActivatorUtilities fills the constructor's dependencies from the provider, so the
        // summary shares the loader and services registered there.
        var summary = ActivatorUtilities.CreateInstance<T>(ServiceProviderFactory.ServiceProvider);
        summary.LoadPath = Path.Combine("roi", file);
        // RoiTabId is the key that the summary's ROIs are filed under in the shared
        // "roiCollection" dictionary.
        summary.RoiTabId = roiTabId;
        return summary;
    }

    private async Task Load(params IRenteniaModuleViewModel[] modules)
    {
        var loader = LoopbackServer.Get<IDataBlockLoader>();
        foreach (var module in modules)
            loader.AddViewModel(module);
        // Init runs after every AddViewModel, so the modules are registered before LoadData reads
        // the folder.
        loader.Init();
        await loader.LoadData(new DataBlock(_result) { ResultPath = _result });
    }

    [Fact]
    public async Task SummaryReadsItsGroupsAndSharesItsRois()
    {
        Write("roi/restricted_diffusion_location_l.json", new
        {
            Groups = new[] { Group("IsC", Roi("A", 6, Location("M1", 20)), Roi("背景", 100)), Group("IsP", Roi("B", 3)) }
        });
        var summary = Summary<RoiSummaryControlViewModel>("restricted_diffusion_location_l.json", "restricted_diffusion");
        var missing = Summary<RoiSummaryControlViewModel>("att_location_l.json", "att");

        await Load(summary, missing);

        Assert.Equal(["IsC", "IsP"], summary.Groups.Select(group => group.Id));
        Assert.Equal([true, false], summary.Groups[0].RoiViewModelCollection.Items.Select(roi => roi.IsChecked));
        // Only "A" counts toward the 6, because the unchecked background's volume of 100 is left
        // out.
        Assert.Equal(6, summary.Groups[0].SelectedVolume);
        Assert.Equal("M1", summary.Groups[0].RoiViewModelCollection.Items[0].Locations.Single().Name);
        // The report list still holds all three ROIs, the unchecked background included.
        Assert.Equal(["A", "背景", "B"], summary.GenerateReportModuleList().Select(item => item.Key));
        Assert.True(summary.Visible);
        // The att file was never written, so that summary loads nothing and stays hidden, while
        // its key still appears in the shared dictionary with no ROIs.
        Assert.False(missing.Visible);
        var shared = LoopbackServer.Get<IDataBlockLoader>()
            .GetSharedData<Dictionary<string, ConcurrentBag<RoiExpanderControlViewModel>>>("roiCollection");
        Assert.Equal(3, shared["restricted_diffusion"].Count);
        Assert.Empty(shared["att"]);
    }

    [Fact]
    public async Task CbfRatiosFollowTheCheckedRois()
    {
        Write("roi/cbf_location_l.json", new { Groups = new[] { Group("IsC", Roi("A", 60), Roi("背景", 100)), Group("IsP", Roi("B", 30)) } });
        var summary = Summary<AStrokeRoiSummaryControlViewModel>("cbf_location_l.json", "cbf");

        await Load(summary);
        // With 60 checked in IsC and 30 in IsP, the expected values equal 30/60 and 30 of 90 in
        // percent; the unchecked background's 100 plays no part.
        Assert.Equal(0.5f, summary.Ratio1);
        Assert.Equal(100f / 3, summary.Ratio2, 3);

        summary.Groups[1].RoiViewModelCollection.Items[0].IsChecked = false;
        // Unchecking B updates both ratios at once, without another load.
        Assert.Equal(0f, summary.Ratio1);
        Assert.Equal(0f, summary.Ratio2);
    }

    [Fact]
    public async Task AspectsScoreDeductsEachCheckedLocationOnce()
    {
        // M1 covers 20 + 20 percent of its region, over the third; M2 only 30 percent; C lies in
        // two ROIs; I only in the unchecked background.
        Write("roi/anterior_aspects_l.json", new
        {
            Groups = new[]
            {
                Group("CBF-IC", Roi("A", 1, Location("M1", 20), Location("M2", 30), Location("C", 5)),
                    Roi("B", 1, Location("M1", 20), Location("C", 5)), Roi("背景", 1, Location("I", 90)))
            }
        });
        var summary = Summary<AspectsScoreRoiSummaryControlViewModel>("anterior_aspects_l.json", "anterior");

        await Load(summary);

        // Starting from 10, only M1 and C are taken off, each once, giving 8.
        Assert.Equal(8, summary.CbfIscScore);
        // The file holds only a CBF-IC group, so the ADC score stays at 10.
        Assert.Equal(10, summary.AdcIscScore);
    }

    [Fact]
    public async Task ANewResultStartsTheAxialOverviewEmpty()
    {
        var overview = LoopbackServer.Get<AxialOverviewControlViewModel>();
        overview.AxialOverviewImgIdList.Add(new AxialImage { ImgId = "CBF" });
        (overview.ShowSwitch, overview.ShowTip) = (true, false);

        // No modules are added here; the overview comes from the provider, and loading a new
        // result is enough to clear it.
        await Load();

        Assert.Empty(overview.AxialOverviewImgIdList);
        Assert.Equal((false, true), (overview.ShowSwitch, overview.ShowTip));
    }

    [Fact]
    public async Task PerfusionGridShowsTheFirstParameterOfTheAtlasTable()
    {
        Write("atlas/AnImage_ASPECTS/CBF.json", new
        {
            Regions = new[]
            {
                new { DisplayName = "M1", Values = new object[] { 40.5, 52, 0.8, 1, 0, 0, "NaN" }, Colors = new[] { 2, 0, 0, 0, 0, 0, 0 }, ReferenceValue = new[] { "45-60", "45-60" } }
            }
        });
        // LoadAtlasName is static, so it is set before the grid is built to keep an earlier test's
        // value from carrying over.
        PerfusionDataGridControlViewModel.LoadAtlasName = string.Empty;
        var grid = ActivatorUtilities.CreateInstance<PerfusionDataGridControlViewModel>(ServiceProviderFactory.ServiceProvider);
        grid.LoadPath = Path.Combine("atlas", "AnImage_ASPECTS");
        var group = ActivatorUtilities.CreateInstance<PerfusionDataGridGroupControlViewModel>(ServiceProviderFactory.ServiceProvider);
        group.PerfusionDataGridViewModelCollection.Add(grid);

        await Load(group);

        Assert.Equal([true, false], group.Parameters.Select(parameter => parameter.IsChecked));
        var row = Assert.Single(grid.RegionsCollection);
        Assert.Equal(("M1", 40.5, 2, "45-60"), (row.DisplayName, row.Values[0], row.Colors[0], row.ReferenceValue[1]));
        // The string "NaN" in the JSON values must load as double.NaN instead of failing the row.
        Assert.True(double.IsNaN(row.Values[6]));
    }
}
