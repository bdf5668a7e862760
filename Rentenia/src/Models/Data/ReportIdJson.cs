/*
 * Defines immutable record-struct shapes for JSON exchanged with a server, each property bound to
 * its snake_case wire name through JsonPropertyName. Response types pair a numeric code with a
 * payload: a job list with a count, an optional notice, or a DICOM node's host, port and aet.
 * Request types carry a key with a report id or chosen series, or an old and new password.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct ReportKeyIdJson
{
    [JsonPropertyName("key")] public string Key { get; init; }

    [JsonPropertyName("report_id")] public int ReportId { get; init; }
}

public readonly record struct ReportIdJson
{
    [JsonPropertyName("report_id")] public int ReportId { get; init; }

    /// <summary>
    /// Nullable, so a missing or null "errno" reads as null rather than 0.
    /// </summary>
    [JsonPropertyName("errno")] public int? ErrorNumber { get; init; }
}

public readonly record struct EditPasswordJson
{
    [JsonPropertyName("old_password")] public string OldPassword { get; init; }

    [JsonPropertyName("new_password")] public string NewPassword { get; init; }
}

public readonly record struct SelectSeriesJson
{
    [JsonPropertyName("key")] public string Key { get; init; }

    [JsonPropertyName("choose_series")] public List<string> SelectedSeries { get; init; }
}

public readonly record struct ServerJobListJsonResponse
{
    [JsonPropertyName("code")] public int Code { get; init; }

    [JsonPropertyName("data")] public List<ServerJobData> DataList { get; init; }

    [JsonPropertyName("count")] public int Count { get; init; }
}

public readonly record struct ServerNoticeJsonResponse
{
    [JsonPropertyName("code")] public int Code { get; init; }

    /// <summary>
    /// Nullable, so a response without a "notice" object yields null instead of a default notice.
    /// </summary>
    [JsonPropertyName("notice")] public ServerNotice? Notice { get; init; }
}

public readonly record struct ServerNotice
{
    [JsonPropertyName("notice_type")] public int NoticeType { get; init; }

    [JsonPropertyName("server_status")] public int ServerStatus { get; init; }

    /// <summary>
    /// With the default converter, System.Text.Json expects ISO 8601 text here and throws
    /// JsonException on other formats.
    /// </summary>
    [JsonPropertyName("create_at")] public DateTime CreateAt { get; init; }

    [JsonPropertyName("id")] public int Id { get; init; }

    [JsonPropertyName("is_show")] public bool ShowMessage { get; init; }

    [JsonPropertyName("content")] public string Content { get; init; }
}

public readonly record struct DicomNodeInfoJsonResponse
{
    [JsonPropertyName("code")] public int Code { get; init; }

    [JsonPropertyName("dicom")] public DicomNodeInfo Dicom { get; init; }
}

public readonly record struct DicomNodeInfo
{
    [JsonPropertyName("host")] public string Host { get; init; }

    [JsonPropertyName("port")] public int Port { get; init; }

    [JsonPropertyName("aet")] public string Aet { get; init; }
}
