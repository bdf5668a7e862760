using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct DongleInfoResponseJson
{
    [JsonPropertyName("code")]
    public int Code { get; init; }
    [JsonPropertyName("msg")]
    public string Msg { get; init; }
    /// <summary>
    /// How many more jobs the server's licence lets it process.
    /// </summary>
    [JsonPropertyName("quota")]
    public int Quota { get; init; }
}
