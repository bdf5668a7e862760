/*
 * Holds a report's id and title as read from JSON.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public class ReportItem
{
    [JsonPropertyName("id")] public int Id { get; init; }

    [JsonPropertyName("title")] public string Title { get; init; }
}
