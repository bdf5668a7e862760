/*
 * Immutable description of one mosaic image: its id (JSON key ImgID), value range with unit,
 * grayscale flag and file path.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct MosaicImageInfo
{
    [JsonPropertyName("ImgID")]
    public string ImgId { get; init; }
    public List<float> Range { get; init; }
    public string Unit { get; init; }
    public bool IsGray { get; init; }
    public string FilePath { get; init; }
}
