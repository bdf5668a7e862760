/*
 * Turns per-region volume data into rows for a list and feeds two pie charts, one for the left
 * side and one for the right. A row is created only for a region that has a legend entry and a
 * positive left or right volume. Every row gets the same MaxVolume, which is the largest
 * single-side volume across all rows. The pie charts receive the full, unfiltered region data.
 */
using System.Collections.Generic;
using System.Linq;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace Rentenia.ViewModels;

using System.Collections.ObjectModel;

public class RoiAnalysisControlViewModel : ControlViewModelBase
{
    public ObservableCollection<RegionFlat> RegionsCollection { get; } = new();

    public RoiPieControlViewModel RoiPieControlViewModelL { get; set; } =
        ServiceProviderFactory.GetOrCreate<RoiPieControlViewModel>();

    public RoiPieControlViewModel RoiPieControlViewModelR { get; set; } =
        ServiceProviderFactory.GetOrCreate<RoiPieControlViewModel>();

    public void LoadData(RegionData[] regionData, Dictionary<string, LegendData> legendDictionary)
    {
        RegionsCollection.Clear();
        var regions = new List<RegionFlat>();
        foreach (var item in regionData)
        {
            if (!legendDictionary.TryGetValue(item.Id, out var legendData)) continue;
            // A missing key leaves the volume at its default of 0.
            item.Volume.TryGetValue("{{R}}", out var volumeR);
            item.Volume.TryGetValue("{{L}}", out var volumeL);
            item.Volume.TryGetValue("{{total}}", out var volumeTotal);
            // A region with no positive left or right volume is skipped, even if its total is
            // positive.
            if (volumeL <= 0 && volumeR <= 0) continue;
            var region = new RegionFlat
            {
                Id = item.Id,
                Name = legendData.Name,
                Condition = legendData.Condition,
                VolumeR = volumeR,
                VolumeL = volumeL,
                VolumeTotal = volumeTotal,
                ColorHex = legendData.Color
            };
            regions.Add(region);
        }

        // DefaultIfEmpty(0) keeps Max from throwing when no rows remain. For example, a left
        // maximum of 12.5 and a right maximum of 20 give every row a MaxVolume of 20.
        var maxL = regions.Select(n => n.VolumeL).DefaultIfEmpty(0).Max();
        var maxR = regions.Select(n => n.VolumeR).DefaultIfEmpty(0).Max();
        regions.ForEach(p => p.MaxVolume = System.Math.Max(maxL, maxR));
        RegionsCollection.AddRange(regions);
        RoiPieControlViewModelL.LoadData(regionData, legendDictionary, "{{L}}");
        RoiPieControlViewModelR.LoadData(regionData, legendDictionary, "{{R}}");
    }
}
