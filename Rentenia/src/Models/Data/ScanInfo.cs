using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

// ReSharper disable InconsistentNaming
#nullable disable
namespace Rentenia.Models.Data;

public readonly record struct ScanInfo(string PatientName, [property: JsonPropertyName("PatientID")]string PatientId, string PatientSex, string PatientAge, string StudyDate)
{
    /// <summary>The result's other scan fields (PatientBirthDate, ASLType, PLD, ...), which the reports read.</summary>
    [JsonExtensionData] public Dictionary<string, JsonElement> OtherFields { get; init; }
}
