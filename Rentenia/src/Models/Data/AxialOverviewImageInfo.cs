/*
 * Immutable record pairing an image id, read from the JSON key ImgID, with its file path.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct AxialOverviewImageInfo
{
    [JsonPropertyName("ImgID")]
    public string ImgId { get; init; }
    public string FilePath { get; init; }
}
