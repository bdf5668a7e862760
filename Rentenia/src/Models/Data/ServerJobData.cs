/*
 * Represents one study job from the server's job list and derives the job table's state from its
 * history entries. The first entry drives Status, import time and the status texts. The key
 * prefers any entry with status 4, which JobSuccess also counts as success. A local cancel flag
 * forces Status to 5, and SetJobCanceled notifies the derived properties.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Rentenia.Models.Data;

public class ServerJobData : ObservableObject
{
    private bool _canceled;

    /// <summary>
    /// Example: with history [status 2 key A, status 4 key B] this yields B. Without a status-4
    /// entry it yields A, and it yields null when the list is null or empty.
    /// </summary>
    public string? Key =>
        HistoryList?.FirstOrDefault(item => item.Status == 4)?.Key ?? FirstHistory?.Key;

    [JsonPropertyName("id")] public int? Id { get; init; }
    [JsonPropertyName("patient_name")] public string PatientName { get; init; } = null!;
    [JsonPropertyName("patient_id")] public string PatientId { get; init; } = null!;
    [JsonPropertyName("patient_age")] public int? PatientAge { get; init; }
    [JsonPropertyName("patient_sex")] public string PatientSex { get; init; } = null!;
    [JsonPropertyName("study_date")] public string StudyDateString { get; init; } = null!;

    public DateTime? StudyDate
    {
        get
        {
            if (StudyDateString is null)
                return null;
            if (DateTime.TryParseExact(StudyDateString, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var dt))
                return dt;
            return null;
        }
    }

    [JsonPropertyName("sequence")] public List<SeriesGroup> Sequence { get; init; } = null!;
    [JsonPropertyName("history")] public List<DataHistory> HistoryList { get; init; } = null!;

    public DateTime? ImportTime => FirstHistory?.ImportTime;
    public bool JobSuccess => HistoryList?.Any(item => item.Status == 4) ?? false;

    public int Status => !_canceled ? FirstHistory?.Status ?? -1 : 5;
    public bool ContainsMultipleHistory => (HistoryList?.Count ?? 0) > 1;

    public bool CancelButtonVisible => Status < 4 && !_canceled;
    // 当历史状态是成功、下载、处理失败或撤销时，都显示删除按钮
    // ReSharper disable once PossibleNullReferenceException
    public bool DeleteButtonVisible => Status >= 4;
    public bool SelectSeriesButtonVisible => Status == 6;

    public string Tooltip => FirstHistory?.Tooltip ?? "";
    public string StatusString => FirstHistory?.StatusString ?? "";

    private DataHistory? FirstHistory => HistoryList?.Count > 0 ? HistoryList[0] : null;

    /// <summary>
    /// Only flips the local flag; HistoryList is left as it is.
    /// </summary>
    public void SetJobCanceled()
    {
        _canceled = true;
        OnPropertyChanged(nameof(Status));
        OnPropertyChanged(nameof(CancelButtonVisible));
        OnPropertyChanged(nameof(DeleteButtonVisible));
        OnPropertyChanged(nameof(Tooltip));
        OnPropertyChanged(nameof(StatusString));
    }
}
