/*
 * Holds one history entry of a server job as read from JSON. It turns the raw fields into display
 * values: a parsed import time, plus status and error texts looked up from the application's
 * resources.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using System.Windows;

namespace Rentenia.Models.Data;

public record DataHistory
{
    [JsonPropertyName("key")] public string Key { get; init; } = null!;

    [JsonPropertyName("import_time")] public string ImportTimeString { get; init; } = null!;

    public DateTime? ImportTime
    {
        get
        {
            if (ImportTimeString is null)
                return null;
            // Only text in exactly the yyyy-MM-dd HH:mm:ss form parses; any other text gives null
            // instead of throwing.
            if (DateTime.TryParseExact(ImportTimeString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var dt))
                return dt;
            return null;
        }
    }

    [JsonPropertyName("errno")] public int? ErrNo { get; init; }
    [JsonPropertyName("status")] public int Status { get; init; }

    public string StatusString => (string)Application.Current.TryFindResource($"ServerJobStatus{Status}");

    /// <summary>
    /// Falls back to the status text when no resource exists for the error number, which includes a
    /// null ErrNo giving the plain key "ServerError".
    /// </summary>
    public string Tooltip => (string)(Application.Current.TryFindResource($"ServerError{ErrNo}") ?? StatusString);
}
