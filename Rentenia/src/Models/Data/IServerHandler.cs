/*
 * Declares the server layer the view models call. It mirrors the calls of IRenteniaHttpClient but
 * mostly returns (bool, string) tuples or converted lists instead of raw JSON replies. It also
 * raises property-change notifications, so bindings can follow Processing, IsLoggedIn and Quota.
 */
using System.ComponentModel;

namespace Rentenia.Models.Data;

public interface IServerHandler : INotifyPropertyChanged, INotifyPropertyChanging
{
    /// <summary>
    /// The only settable member here, so callers outside the handler can switch this flag
    /// themselves.
    /// </summary>
    bool Processing { get; set; }
    bool IsLoggedIn { get; }
    int Quota { get; }
    Task<(bool, string)> ProcessData(DataBlock dataBlock, CancellationToken token);
    /// <summary>
    /// Unlike ProcessData, this takes no cancellation token.
    /// </summary>
    Task<(bool, string)> DownloadData(DataBlock dataBlock);
    Task<(bool, string)> DownloadReport(string key, int id, string savePath, CancellationToken token);
    Task<(bool, string)> EditPassword(string oldPassword, string newPassword);
    /// <summary>
    /// Both list calls return the jobs paired with an int rather than the raw
    /// ServerJobListJsonResponse.
    /// </summary>
    Task<(List<ServerJobData>, int)> CheckServerJobList(int limit, int offset);
    Task<(List<ServerJobData>, int)> SearchData(SearchQueryJson json);
    Task<List<ReportItem>> GetReportList(string key);
    /// <summary>
    /// Returns a string, where the HTTP client's Login returns a bare Task.
    /// </summary>
    Task<string> Login(string username, string password);
    Task Cancel(string key);
    Task DeleteReport(string key, int id);
    Task<(bool, string)> DownloadArchive(string key, string savePath, CancellationToken token);
    Task<(bool, string)> DownloadSorted(string key, string savePath, CancellationToken token);
    /// <summary>
    /// Takes int?, which differs from the string id of IRenteniaHttpClient.DeleteData.
    /// </summary>
    Task<(bool, string)> DeleteData(int? id, CancellationToken cancellationToken);
    Task<(bool, string)> DeleteHistory(string key, CancellationToken cancellationToken);

    Task UpdateDongleInfo();
    /// <summary>
    /// Nullable result, so callers must handle a missing notice; GetDicomNodeInfo below is nullable
    /// the same way.
    /// </summary>
    Task<ServerNotice?> GetNotice();
    Task<List<SeriesGroup>> GetSeriesGroupList(string key);
    Task<(bool, string)> SelectSeries(string key, List<string> series);
    /// <summary>
    /// Takes a file name and a token in addition to the JSON, which the HTTP client's
    /// SelectReportModule does not.
    /// </summary>
    Task<(bool, string)> SelectReportModule(string fileName, SelectReportModuleJson json, CancellationToken token);
    Task<(bool, string)> PushToPacs(string key, int id);
    Task<DicomNodeInfo?> GetDicomNodeInfo();
}
