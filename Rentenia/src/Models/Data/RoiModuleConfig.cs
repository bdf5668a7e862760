/*
 * Holds an ROI module's file paths for the axial image, the render-data JSON and the grayscale
 * background, read from snake_case JSON keys; AxialImage extends it.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

/// <summary>
///     ROI 模块的配置数据
/// </summary>
public record RoiModuleConfig : ModuleConfigBase
{
    /// <summary>
    ///     轴位图像的路径
    /// </summary>
    [JsonPropertyName("image_file_path")]
    public string ImageFilePath { get; init; }

    /// <summary>
    ///     渲染数据文件的路径（.json）
    /// </summary>
    [JsonPropertyName("json_file_path")]
    public string JsonFilePath { get; init; }

    /// <summary>
    ///     灰度背景文件的路径
    /// </summary>
    [JsonPropertyName("background_image_file_path")]
    public string BackgroundImageFilePath { get; init; }

    /// <summary>
    /// Paths start empty, not null, so a JSON document lacking any of these keys still leaves
    /// non-null strings after deserialization.
    /// </summary>
    public RoiModuleConfig()
    {
        ImageFilePath = string.Empty;
        JsonFilePath = string.Empty;
        BackgroundImageFilePath = string.Empty;
    }
}
