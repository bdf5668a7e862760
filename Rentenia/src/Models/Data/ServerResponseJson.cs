/*
 * Immutable general server reply, mapping the JSON keys code, msg and errno.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct ServerResponseJson
{
    [JsonPropertyName("code")]
    public int Code { get; init; }
    [JsonPropertyName("msg")]
    public string Msg { get; init; }
    [JsonPropertyName("errno")]
    public int ErrorNumber { get; init; }
}
