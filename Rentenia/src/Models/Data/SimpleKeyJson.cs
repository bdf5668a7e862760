/*
 * Immutable wrapper for a JSON object whose only field is key.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct SimpleKeyJson
{
    [JsonPropertyName("key")]
    public string Key { get; init; }
}
