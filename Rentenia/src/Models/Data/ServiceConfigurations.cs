/*
 * Collects the server endpoint paths. The fixed paths are constants, while the rest are properties
 * rebuilt from the static AppName field on every read, so a change to AppName affects every later
 * read. Paths containing {0}, {1} or {2} are composite format templates whose placeholders must be
 * filled before use.
 */
namespace Rentenia.Models.Data;

public static class ServiceConfigurations
{
    public const string PostLoginPath = "/token";
    public const string PutEditPasswordPath = "/user/password";
    public const string GetDownloadArchivePath = "/study/{0}/archive";
    public const string GetDongleInfoPath = "/dongle";
    public const string GetNoticePath = "/notice";
    public const string GetDicomNodeInfo = "/dicom/node";

    public static string UpdateServerAddress => "https://update.vendor.example/" + AppName;
    /// <summary>
    /// Example: with AppName set to "demo", this yields "/demo/handle/packet".
    /// </summary>
    public static string PostProcessDataPath => "/" + AppName + "/handle/packet";
    public static string PostCancelPath => "/" + AppName + "/cancel";
    public static string DeleteReportPath => "/" + AppName + "/report";
    public static string GetReportPath => "/" + AppName + "/{0}/report/{1}/{2}";
    public static string GetServerJobListPath => "/" + AppName + "/work/list";
    public static string GetCheckResultPath => "/" + AppName + "/{0}/result/packet";
    public static string GetReportLIstPath => "/" + AppName + "/{0}/report/list";
    public static string GetDownloadSortedPath => "/" + AppName + "/{0}/result/sorted";
    public static string DeleteDataPath => "/" + AppName + "/patient";
    public static string DeleteHistoryPath => "/" + AppName + "/history";
    public static string GetSeriesGroupListPath => "/" + AppName + "/{0}/handle/series_view";
    public static string PostSelectSeriesPath => "/" + AppName + "/handle/choose";
    public static string PostSearchPath => "/" + AppName + "/find";
    public static string PostStartPath => "/" + AppName + "/handle/start";
    public static string PostPushReportPath => "/" + AppName + "/report/store";
    public static string PostSelectReportModulePath => "/" + AppName + "/report/filter";

    /// <summary>
    /// Evaluated once when the type is initialized, under the current user's temp path. It is a
    /// field rather than a const, so it can be reassigned.
    /// </summary>
    public static string TempFolder = Path.Combine(Path.GetTempPath(), @"TalroTor\rentenia\");
    public static string AppName = "";
}
