/*
 * Immutable reply to a processing request, mapping the JSON keys code, msg, key, callback and
 * errno; it adds key and callback to ServerResponseJson's fields.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct ProcessDataResponseJson
{
    [JsonPropertyName("code")]
    public int Code { get; init; }
    [JsonPropertyName("msg")]
    public string Msg { get; init; }
    [JsonPropertyName("key")]
    public string Key { get; init; }
    [JsonPropertyName("callback")]
    public string CallBack { get; init; }
    [JsonPropertyName("errno")]
    public int ErrorNumber { get; init; }
}
