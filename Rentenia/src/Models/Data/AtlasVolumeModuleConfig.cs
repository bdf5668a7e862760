/*
 * Module settings read from JSON: the atlas_table_list names and a required atlas_table_file_path
 * string.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public record AtlasVolumeModuleConfig : ModuleConfigBase
{
    [JsonPropertyName("atlas_table_list")] public List<string> PerfusionTables { get; init; }
    
    [JsonPropertyName("atlas_table_file_path")] public required string ValueJson { get; init; }
}
