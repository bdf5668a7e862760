/*
 * Defines the module configuration records read from JSON. A "type" discriminator picks the
 * concrete record: atlas, tile, roi or atlas_volume. The base record carries the value range and
 * unit, and the atlas and tile records add file paths that are resolved against a result folder.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Rentenia.Models.Report;

namespace Rentenia.Models.Data;

[JsonPolymorphic(TypeDiscriminatorPropertyName = "type")]
[JsonDerivedType(typeof(AtlasModuleConfig), "atlas")]
[JsonDerivedType(typeof(TileModuleConfig), "tile")]
[JsonDerivedType(typeof(RoiModuleConfig), "roi")]
[JsonDerivedType(typeof(AtlasVolumeModuleConfig), "atlas_volume")]
public abstract record ModuleConfigBase
{
    [JsonIgnore]
    public string Type { get; init; }
    
    /// <summary>
    /// Settable because ConfigService.GetModuleConfig fills it from the dictionary key after
    /// deserialisation.
    /// </summary>
    public string ModuleKey { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to two zeros. The report reads index 0 as the colour bar minimum and index 1 as the
    /// maximum.
    /// </summary>
    public float[] Range { get; init; } = new float[2];
    
    public string? Unit { get; init; }
    
}

public record AtlasModuleConfig : ModuleConfigBase
{
    [JsonPropertyName("atlas_table_list")]
    public List<string>? PerfusionTables { get; init; }
    
    [JsonPropertyName("mosaic_file_path")]
    public string MosaicFilePath { get; init; } = string.Empty;

    /// <summary>
    /// Path template into which the report substitutes each perfusion table key through
    /// RenteniaUtility.ReplaceServerString.
    /// </summary>
    [JsonPropertyName("atlas_table_file_path")]
    public required string ValueJson { get; init; }
}

public record TileModuleConfig : ModuleConfigBase
{
    [JsonPropertyName("file_path")]
    public string MosaicFilePath { get; init; } = string.Empty;

}
