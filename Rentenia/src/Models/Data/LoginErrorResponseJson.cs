/*
 * Immutable shape of a login error reply: an errno plus count and seconds fields, which stay null
 * when the JSON omits them.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct LoginErrorResponseJson
{
    [JsonPropertyName("errno")]
    public int ErrorNumber { get; init; }

    [JsonPropertyName("count")]
    public int? Count { get; init; }

    [JsonPropertyName("seconds")]
    public int? Seconds { get; init; }
}
