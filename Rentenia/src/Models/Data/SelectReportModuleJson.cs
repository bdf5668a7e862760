/*
 * Immutable value type that System.Text.Json fills from a report-module selection object, mapping
 * each property to its snake_case key and reading display_modules as a nested ReportModules value.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data {
    public readonly record struct SelectReportModuleJson {
        [JsonPropertyName("key")]
        public string Key { get; init; }

        [JsonPropertyName("anonymous")]
        public bool Anonymous { get; init; }

        [JsonPropertyName("override")]
        public bool Override { get; init; }

        [JsonPropertyName("title")]
        public string Title { get; init; }

        [JsonPropertyName("display_modules")]
        public ReportModules DisplayModules { get; init; }
    }
}
