using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

/// <summary>
///     渲染数据
/// </summary>
public readonly record struct RoiDataJson
{
    /// <summary>
    ///     图例
    /// </summary>
    public LegendData[] Legend { get; init; }

    /// <summary>
    ///     区块组数据
    /// </summary>
    [JsonPropertyName("region_groups")]
    public Dictionary<string, RegionGroupData> RegionGroups { get; init; }

    /// <summary>
    ///     灰度背景马赛克 PNG 文件路径
    /// </summary>
    [JsonPropertyName("background_mosaic_file_path")]
    public string BackgroundPngFilePath { get; init; }

    /// <summary>
    ///     灰度背景原始 DICOM（DCM）文件路径
    /// </summary>
    [JsonPropertyName("background_dicom_file_path")]
    public string? BackgroundDcmFilePath { get; init; }

    /// <summary>
    ///     导航对应的图像键名
    /// </summary>
    [JsonPropertyName("axial_image_key")]
    public string AxialImageKey { get; init; }

    /// <summary>
    ///     导航
    /// </summary>
    [JsonPropertyName("navigation")]
    public Dictionary<string, List<string>> Navigation { get; init; }
}

/// <summary>
///     区块组
/// </summary>
public readonly record struct RegionGroupData
{
    /// <summary>
    ///     区块组 ID
    /// </summary>
    public string Id { get; init; }

    /// <summary>
    ///     区块组数据
    /// </summary>
    public RegionData[] Regions { get; init; }

    /// <summary>
    ///     马赛克 PNG 文件路径
    /// </summary>
    [JsonPropertyName("mosaic_file_path")]
    public string PngFilePath { get; init; }

    /// <summary>
    ///     DICOM（DCM）文件路径
    /// </summary>
    [JsonPropertyName("dicom_file_path")]
    public string? DcmFilePath { get; init; }
}

/// <summary>
///     区块数据
/// </summary>
public record RegionData
{
    /// <summary>
    ///     区块 ID
    /// </summary>
    public string Id { get; init; }

    /// <summary>
    ///     体积
    /// </summary>
    public Dictionary<string, double> Volume { get; init; }

    /// <summary>
    /// Unlike the struct records in this file, this is a reference-type record. A default struct
    /// such as RegionGroupData leaves its arrays and dictionaries null, but every RegionData built
    /// by the deserializer gets the defaults set here.
    /// </summary>
    public RegionData()
    {
        // An entry with no "Id" key gets an empty Id rather than null.
        Id = string.Empty;
        // An empty dictionary lets callers enumerate or look up volumes without a null check. A
        // missing key then means that entry has no volume.
        Volume = [];
    }
}

/// <summary>
///     图例
/// </summary>
public readonly record struct LegendData
{
    /// <summary>
    ///     图例 ID
    /// </summary>
    public string Id { get; init; }

    /// <summary>
    ///     图例名称
    /// </summary>
    public string Name { get; init; }

    /// <summary>
    ///     独特颜色
    /// </summary>
    public string Color { get; init; }

    /// <summary>
    ///     表格颜色
    /// </summary>
    [JsonPropertyName("table_color")]
    public string TableColor { get; init; }

    /// <summary>
    ///     条件
    /// </summary>
    public string? Condition { get; init; }
}
