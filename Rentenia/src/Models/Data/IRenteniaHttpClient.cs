/*
 * Declares the raw server calls. Each returns the server's JSON reply type or simply completes.
 * The upload and download calls take a zip path or a save path plus a cancellation token. Jobs are
 * addressed by a string key, and reports by that key plus an integer id.
 */
namespace Rentenia.Models.Data;

public interface IRenteniaHttpClient
{
    Task Login(string username, string password);
    Task<ServerResponseJson> EditPassword(string oldPassword, string newPassword);
    Task<ServerResponseJson> Cancel(string key);
    Task<ServerResponseJson> DeleteReport(string key, int id);
    Task<DongleInfoResponseJson> UpdateDongleInfo();
    Task<ServerJobListJsonResponse> CheckServerJobList(int limit, int offset);
    Task<List<ReportItem>> GetReportList(string key);
    Task<ServerJobListJsonResponse> SearchData(SearchQueryJson json);

    Task DownloadReport(string key, int id, string savePath, CancellationToken token);
    Task<ProcessDataResponseJson> ProcessData(string zipPath, CancellationToken token);

    /// <summary>
    /// These calls take a key and a save path and hand back no reply object, unlike most calls
    /// above.
    /// </summary>
    Task CheckResult(string key, string savePath, CancellationToken token);

    Task DownloadArchive(string key, string savePath, CancellationToken token);

    Task DownloadSorted(string key, string savePath, CancellationToken token);

    Task<ServerResponseJson> DeleteData(string id, CancellationToken token);

    Task<ServerResponseJson> DeleteHistory(string key, CancellationToken token);

    Task<ServerNoticeJsonResponse> GetNotice();
    Task<SeriesGroupListJson> GetSeriesGroupList(string key);
    Task<ServerResponseJson> SelectSeries(string key, List<string> series);
    Task<ServerResponseJson> Start(string key);

    Task<ReportIdJson> SelectReportModule(SelectReportModuleJson json);
    Task<ServerResponseJson> PushToPacs(string key, int id);
    Task<DicomNodeInfoJsonResponse> GetDicomNodeInfo();
}
