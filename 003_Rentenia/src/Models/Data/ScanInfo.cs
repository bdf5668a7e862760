using System.Text.Json.Serialization;

// ReSharper disable InconsistentNaming
#nullable disable
namespace Rentenia.Models.Data;

public readonly record struct ScanInfo(string PatientName, [property: JsonPropertyName("PatientID")]string PatientId, string PatientSex, string PatientAge, string StudyDate);
