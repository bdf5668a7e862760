/*
 * Filter part of a search query: ranges travel as lists and the other criteria as plain strings,
 * all under snake_case keys.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct SearchQueryCondition {
    /// <summary>
    /// [importTimeStart, importTimeEnd]
    /// </summary>
    [JsonPropertyName("last_update_time")]
    public required List<string> ImportTime {
        get; init;
    }

    [JsonPropertyName("study_date")]
    public required List<string> StudyDate {
        get; init;
    }

    [JsonPropertyName("patient_id")]
    public required string PatientId {
        get; init;
    }

    [JsonPropertyName("patient_name")]
    public required string PatientName {
        get; init;
    }

    /// <summary>
    /// [ageMin, ageMax]
    /// </summary>
    [JsonPropertyName("patient_age")]
    public required List<int> PatientAge {
        get; init;
    }

    [JsonPropertyName("patient_sex")]
    public required string PatientSex {
        get; init;
    }
}
