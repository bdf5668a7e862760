/*
 * Top-level search request that wraps the filter conditions with limit and offset paging values,
 * all required when deserializing.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct SearchQueryJson {
    [JsonPropertyName("conditions")]
    public required SearchQueryCondition Conditions {
        get; init;
    }

    [JsonPropertyName("limit")]
    public required int Limit {
        get; init;
    }

    [JsonPropertyName("offset")]
    public required int Offset {
        get; init;
    }
}
