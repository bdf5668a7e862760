using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

/// <summary>
///     轴位图像的配置数据
/// </summary>
public record AxialImage : RoiModuleConfig
{
    /// <summary>
    ///     轴位图像的 Key 值
    /// </summary>
    [JsonPropertyName("id")]
    public string ImgId { get; init; }

    /// <summary>
    ///     是否为灰度图像
    /// </summary>
    [JsonPropertyName("is_gray")]
    public bool IsGray { get; init; }

    /// <summary>
    /// The base constructor runs first, so the inherited path properties are also empty strings
    /// when their keys are absent.
    /// </summary>
    public AxialImage()
    {
        // Keeps ImgId non-null when the "id" key is missing, which lets it be used as a key
        // without null checks.
        ImgId = string.Empty;
    }
}
