using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Rentenia.Models.Data;
using Rentenia.Utility;

namespace Rentenia.ViewModels
{
    public partial class PerfusionDataGridControlViewModel : ControlViewModelBase,
        IRenteniaModuleViewModel
    {
        public PerfusionDataGridControlViewModel()
        {
        }

        /// <summary>
        /// The module form: a grid per table of the module's config, read under resultPath and
        /// titled by imageId.
        /// </summary>
        public PerfusionDataGridControlViewModel(string resultPath, string imageId)
        {
            ResultPath = resultPath;
            InitTitleByResource(imageId);
        }

        /// <summary>
        /// The parameter every grid shows (a key of additionalInfo.AtlasInfoListDict), set by the
        /// group.
        /// </summary>
        public static string LoadAtlasName { get; set; } = string.Empty;

        public string? GridTabName { get; set; }

        /// <summary>
        /// The module form's grids, one per table.
        /// </summary>
        public ObservableCollection<PerfusionDataGridControlViewModel> GridCollection { get; } = [];

        /// <summary>
        /// LoadPath is an atlas folder relative to the block's result folder; the table shown is the
        /// file named after LoadAtlasName in it.
        /// </summary>
        public Task LoadData(Models.Data.DataBlock dataBlock) =>
            LoadTable(Path.Combine(dataBlock.ResultPath, LoadPath, LoadAtlasName + ".json"));

        public Task LoadData(AtlasModuleConfig config) => LoadTables(config.PerfusionTables, config.ValueJson);

        public Task LoadDataAsync(AtlasVolumeModuleConfig config) => LoadTables(config.PerfusionTables, config.ValueJson);

        /// <summary>
        /// A grid per table key, read from valueJson with its placeholder replaced by the key and
        /// named by the resource of the key without "AnImage_", as in the report.
        /// </summary>
        private async Task LoadTables(List<string>? tableKeys, string valueJson)
        {
            GridCollection.Clear();
            foreach (var tableKey in tableKeys ?? [])
            {
                var grid = new PerfusionDataGridControlViewModel
                {
                    GridTabName = RenteniaUtility.GetResourceByResourceKey(tableKey.TrimPrefix("AnImage_"))
                };
                await grid.LoadTable(Path.Combine(ResultPath, valueJson.ReplaceServerString(tableKey)));
                GridCollection.Add(grid);
            }
        }

        private async Task LoadTable(string path)
        {
            // A missing file throws before the table is touched.
            string jsonText = await File.ReadAllTextAsync(path);
            Models.Data.PerfusionDataJson rawData = JsonSerializer.Deserialize<Models.Data.PerfusionDataJson>(jsonText, Rentenia.Utility.UtilityExtensions.JsonSerializerOptions)!;
            // The table is cleared only after parsing succeeds, so a failed load keeps the
            // previous rows.
            RegionsCollection.Clear();
            foreach (var region in rawData.Regions ?? [])
                RegionsCollection.Add(region);
        }

        public ObservableCollection<Models.Data.PerfusionData> RegionsCollection { get; } = [];

        public string LoadPath { get; set; } = string.Empty;

        public void Init()
        {
        }

        public override void Dispose()
        {
            RegionsCollection.Clear();
            foreach (var grid in GridCollection)
                grid.Dispose();
            GridCollection.Clear();
        }
    }
}
