using System.Collections.Generic;

namespace Rentenia.Models.Data
{
    public readonly record struct RoiSummaryDataJson
    {
        public bool? Visible { get; init; }
        public List<RoiGroup>? Groups { get; init; }
    }

    public readonly record struct RoiGroup
    {
        public string? Name { get; init; }
        public string? FullName { get; init; }
        /// <summary>
        /// Binds the uppercase JSON key "ID".
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("ID")]
        public string? Id { get; init; }
        public string? Color { get; init; }

        public List<RoiData>? Regions { get; init; }
        public int? Score { get; init; }

        /// <summary>
        /// The hyphenated JSON key is not a valid C# name, so it is mapped explicitly.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("Z-Index")]
        public int? ZIndex { get; init; }
    }
}
