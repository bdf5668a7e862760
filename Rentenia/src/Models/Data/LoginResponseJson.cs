/*
 * Immutable record for a login reply, carrying the access_token and token_type JSON fields.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct LoginResponseJson
{
    [JsonPropertyName("access_token")]
    public string AccessToken { get; init; }

    [JsonPropertyName("token_type")]
    public string TokenType { get; init; }
}
