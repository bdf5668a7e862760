/*
 * Three nested value types give System.Text.Json a JSON shape to fill: a response with a numeric
 * code and named groups, where each group holds series carrying a description and uid.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data
{
    public readonly record struct SeriesGroupListJson
    {
        [JsonPropertyName("code")]
        public int Code { get; init; }
        
        /// <summary>
        /// If series_group is absent, this stays null, because properties not found in the JSON
        /// keep their default.
        /// </summary>
        [JsonPropertyName("series_group")]
        public List<SeriesGroup> SeriesGroupList { get; init; }
    }

    public readonly record struct SeriesGroup
    {
        [JsonPropertyName("name")]
        public string Name { get; init; }

        [JsonPropertyName("series")]
        public List<Series> Series { get; init; }
    }

    public readonly record struct Series
    {
        [JsonPropertyName("series_description")]
        public string SeriesDescription { get; init; }

        [JsonPropertyName("uid")]
        public string Uid { get; init; }
    }
}
