/*
 * Links a region tab id, read from the JSON key Region, to an image id read from ImgID.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct RoiOverlayInfo
{
    [JsonPropertyName("Region")]
    public string RoiTabId { get; init; }
    [JsonPropertyName("ImgID")]
    public string ImgId { get; init; }
}
