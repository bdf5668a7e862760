using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Rentenia.ViewModels
{
    public partial class PerfusionDataGridControlViewModel : ObservableObject,
        IRenteniaModuleViewModel
    {
        public async Task LoadData(Models.Data.DataBlock dataBlock)
        {
            // LoadPath is relative to the block's result folder; a missing file throws before the
            // table is touched.
            string jsonText = await File.ReadAllTextAsync(Path.Combine(dataBlock.ResultPath, LoadPath));
            Models.Data.PerfusionDataJson rawData = JsonSerializer.Deserialize<Models.Data.PerfusionDataJson>(jsonText, Utility.UtilityExtensions.JsonSerializerOptions)!;
            // The table is cleared only after parsing succeeds, so a failed load keeps the
            // previous rows.
            RegionsCollection.Clear();
            foreach (var region in rawData.Regions)
                RegionsCollection.Add(region);
        }

        public ObservableCollection<Models.Data.PerfusionData> RegionsCollection { get; } = [];

        public string LoadPath { get; set; } = string.Empty;

        public void Init()
        {
        }
    }
}
