/*
 * Wraps each server call in one request and response: Login posts a form and keeps a bearer token
 * in a static field, and every request built later by Request copies that token into its
 * Authorization header when it is created. JSON calls go through Send, which disposes the request
 * and response, throws on a non-success status and deserialises the body. File calls go through
 * Download or CheckResult, which read the headers first and stream the body to disk through Save.
 * Path placeholders and query values are URL-escaped first, so a key with spaces or slashes stays
 * in one segment.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Rentenia.Models.Data;

/// <summary>
/// Typed client for the server paths of ServiceConfigurations; the base address is set where it
/// is registered. Non-success answers throw HttpRequestException with the status code, so callers
/// can tell a 401 apart.
/// </summary>
public class RenteniaHttpClient : IRenteniaHttpClient
{
    /// <summary>
    /// Static because clients are created per call while the login lasts for the session.
    /// </summary>
    private static AuthenticationHeaderValue? _auth;

    private readonly HttpClient _httpClient;
    private readonly ILogger _logger;

    public RenteniaHttpClient(HttpClient httpClient, ILogger logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// Requests built after this call carry no Authorization header until Login succeeds again.
    /// Requests built earlier keep the header they copied.
    /// </summary>
    public static void ClearToken() => _auth = null;

    public async Task Login(string username, string password)
    {
        var form = new Dictionary<string, string> { ["username"] = username, ["password"] = password };
        // This request is built directly rather than through Request, so any stored token is not
        // sent with the login itself.
        using var request = new HttpRequestMessage(HttpMethod.Post, ServiceConfigurations.PostLoginPath)
        {
            Content = new FormUrlEncodedContent(form)
        };
        using var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
        // Only a refused login with a JSON body can carry an error number. Every other failure
        // falls through to EnsureSuccessStatusCode below.
        if (!response.IsSuccessStatusCode && response.Content.Headers.ContentType?.MediaType == "application/json")
        {
            LoginErrorResponseJson error = default;
            try
            {
                error = await response.Content.ReadFromJsonAsync<LoginErrorResponseJson>().ConfigureAwait(false);
            }
            catch (JsonException)
            {
                // Not a refusal with an error number; the status code below tells what happened.
            }
            // An error number of zero means no specific reason was given, so the status code
            // decides what is thrown.
            if (error.ErrorNumber != 0)
            {
                throw new LoginErrorException(error);
            }
        }

        response.EnsureSuccessStatusCode();
        var login = await response.Content.ReadFromJsonAsync<LoginResponseJson>().ConfigureAwait(false);
        // Without this check, a success answer that has no token would leave the previous token in
        // place.
        if (string.IsNullOrEmpty(login.AccessToken))
        {
            throw new InvalidDataException("The login answer holds no access token");
        }

        // The field is static, so this replaces the token for every instance at once.
        _auth = new AuthenticationHeaderValue("Bearer", login.AccessToken);
        _logger.LogInformation("Logged in as {user}", username);
    }

    public Task<ServerResponseJson> EditPassword(string oldPassword, string newPassword) =>
        Send<ServerResponseJson>(Request(HttpMethod.Put, ServiceConfigurations.PutEditPasswordPath,
            new EditPasswordJson { OldPassword = oldPassword, NewPassword = newPassword }));

    public Task<ServerResponseJson> Cancel(string key) =>
        Send<ServerResponseJson>(Request(HttpMethod.Post, ServiceConfigurations.PostCancelPath, new SimpleKeyJson { Key = key }));

    public Task<ServerResponseJson> DeleteReport(string key, int id) =>
        Send<ServerResponseJson>(Request(HttpMethod.Delete, ServiceConfigurations.DeleteReportPath,
            new ReportKeyIdJson { Key = key, ReportId = id }));

    public Task<DongleInfoResponseJson> UpdateDongleInfo() =>
        Send<DongleInfoResponseJson>(Request(HttpMethod.Get, ServiceConfigurations.GetDongleInfoPath));

    /// <summary>
    /// Limit and offset are ints, so they go into the query without escaping.
    /// </summary>
    public Task<ServerJobListJsonResponse> CheckServerJobList(int limit, int offset) =>
        Send<ServerJobListJsonResponse>(Request(HttpMethod.Get,
            $"{ServiceConfigurations.GetServerJobListPath}?limit={limit}&offset={offset}"));

    public Task<List<ReportItem>> GetReportList(string key) =>
        Send<List<ReportItem>>(Request(HttpMethod.Get, Format(ServiceConfigurations.GetReportLIstPath, key)));

    public Task<ServerJobListJsonResponse> SearchData(SearchQueryJson json) =>
        Send<ServerJobListJsonResponse>(Request(HttpMethod.Post, ServiceConfigurations.PostSearchPath, json));

    /// <summary>
    /// The third part of the report path names the format asked for.
    /// </summary>
    public Task DownloadReport(string key, int id, string savePath, CancellationToken token) =>
        Download(string.Format(ServiceConfigurations.GetReportPath, Uri.EscapeDataString(key), id, "pdf"), savePath, token);

    public async Task<ProcessDataResponseJson> ProcessData(string zipPath, CancellationToken token)
    {
        // The file has to stay open while Send streams it as the request body. The await keeps the
        // using alive until the upload ends.
        await using var stream = File.OpenRead(zipPath);
        var content = new MultipartFormDataContent { { new StreamContent(stream), "file", Path.GetFileName(zipPath) } };
        var request = Request(HttpMethod.Post, ServiceConfigurations.PostProcessDataPath);
        request.Content = content;
        // Send disposes the request, and the multipart content goes with it.
        return await Send<ProcessDataResponseJson>(request, token).ConfigureAwait(false);
    }

    /// <summary>
    /// A JSON answer means there is no result file yet: it is thrown as ResultNotReadyException,
    /// whose Code tells a pending job (0) from a failed one.
    /// </summary>
    public async Task CheckResult(string key, string savePath, CancellationToken token)
    {
        using var request = Request(HttpMethod.Get, Format(ServiceConfigurations.GetCheckResultPath, key));
        // ResponseHeadersRead returns as soon as the headers arrive. That lets the content type be
        // checked before the body, which may be a large file, is read.
        using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token)
                                              .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        // EndsWith also matches types such as application/problem+json. An answer with no content
        // type is treated as the file.
        if (response.Content.Headers.ContentType?.MediaType?.EndsWith("json") == true)
        {
            var answer = await response.Content.ReadFromJsonAsync<ServerResponseJson>(token).ConfigureAwait(false);
            // This is thrown even on a success status, so a caller polling a job catches it
            // instead of checking a return value.
            throw new ResultNotReadyException(answer);
        }

        await Save(response, savePath, token).ConfigureAwait(false);
    }

    public Task DownloadArchive(string key, string savePath, CancellationToken token) =>
        Download(Format(ServiceConfigurations.GetDownloadArchivePath, key), savePath, token);

    public Task DownloadSorted(string key, string savePath, CancellationToken token) =>
        Download(Format(ServiceConfigurations.GetDownloadSortedPath, key), savePath, token);

    public Task<ServerResponseJson> DeleteData(string id, CancellationToken token) =>
        Send<ServerResponseJson>(Request(HttpMethod.Delete,
            $"{ServiceConfigurations.DeleteDataPath}?id={Uri.EscapeDataString(id)}"), token);

    public Task<ServerResponseJson> DeleteHistory(string key, CancellationToken token) =>
        Send<ServerResponseJson>(Request(HttpMethod.Delete,
            $"{ServiceConfigurations.DeleteHistoryPath}?key={Uri.EscapeDataString(key)}"), token);

    public Task<ServerNoticeJsonResponse> GetNotice() =>
        Send<ServerNoticeJsonResponse>(Request(HttpMethod.Get, ServiceConfigurations.GetNoticePath));

    public Task<SeriesGroupListJson> GetSeriesGroupList(string key) =>
        Send<SeriesGroupListJson>(Request(HttpMethod.Get, Format(ServiceConfigurations.GetSeriesGroupListPath, key)));

    public Task<ServerResponseJson> SelectSeries(string key, List<string> series) =>
        Send<ServerResponseJson>(Request(HttpMethod.Post, ServiceConfigurations.PostSelectSeriesPath,
            new SelectSeriesJson { Key = key, SelectedSeries = series }));

    public Task<ServerResponseJson> Start(string key) =>
        Send<ServerResponseJson>(Request(HttpMethod.Post, ServiceConfigurations.PostStartPath, new SimpleKeyJson { Key = key }));

    public async Task<ReportIdJson> SelectReportModule(SelectReportModuleJson json)
    {
        var answer = await Send<ReportIdJson>(Request(HttpMethod.Post, ServiceConfigurations.PostSelectReportModulePath, json))
            .ConfigureAwait(false);
        // A null or zero number means success. Any other number is thrown instead of being
        // returned.
        if (answer.ErrorNumber is not null and not 0)
        {
            throw new SelectReportModuleFailedException(answer.ErrorNumber.Value);
        }

        return answer;
    }

    public Task<ServerResponseJson> PushToPacs(string key, int id) =>
        Send<ServerResponseJson>(Request(HttpMethod.Post, ServiceConfigurations.PostPushReportPath,
            new ReportKeyIdJson { Key = key, ReportId = id }));

    public Task<DicomNodeInfoJsonResponse> GetDicomNodeInfo() =>
        Send<DicomNodeInfoJsonResponse>(Request(HttpMethod.Get, ServiceConfigurations.GetDicomNodeInfo));

    /// <summary>
    /// For example, the key "a b/c" becomes "a%20b%2Fc" before it fills the path's first
    /// placeholder.
    /// </summary>
    private static string Format(string path, string key) => string.Format(path, Uri.EscapeDataString(key));

    private static HttpRequestMessage Request(HttpMethod method, string path)
    {
        var request = new HttpRequestMessage(method, path);
        // The token is copied when the request is built, so a request made before Login or after
        // ClearToken goes out without credentials.
        request.Headers.Authorization = _auth;
        return request;
    }

    private static HttpRequestMessage Request<T>(HttpMethod method, string path, T body)
    {
        var request = Request(method, path);
        // JsonContent serialises the body with its own default options, not the ones used for
        // reading answers.
        request.Content = JsonContent.Create(body);
        return request;
    }

    private async Task<T> Send<T>(HttpRequestMessage request, CancellationToken token = default)
    {
        // Send disposes the request here, so the public methods that pass a new request need no
        // using of their own.
        using (request)
        {
            using var response = await _httpClient.SendAsync(request, token).ConfigureAwait(false);
            // The status is checked before the body is read, so an error body never reaches the
            // deserialiser.
            response.EnsureSuccessStatusCode();
            // A body holding only JSON null yields default(T), which is null for reference types,
            // despite the null-forgiving operator.
            return (await response.Content.ReadFromJsonAsync<T>(token).ConfigureAwait(false))!;
        }
    }

    private async Task Download(string path, string savePath, CancellationToken token)
    {
        using var request = Request(HttpMethod.Get, path);
        using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token)
                                              .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        await Save(response, savePath, token).ConfigureAwait(false);
    }

    private static async Task Save(HttpResponseMessage response, string savePath, CancellationToken token)
    {
        // A bare file name has no folder part, so the file is written relative to the working
        // directory.
        var folder = Path.GetDirectoryName(savePath);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        // FileMode.Create overwrites an existing file. FileShare.None keeps other openers out
        // until the copy ends.
        await using var file = new FileStream(savePath, FileMode.Create, FileAccess.Write, FileShare.None);
        // The stream is copied as it arrives, so the whole file is never held in memory.
        await response.Content.CopyToAsync(file, token).ConfigureAwait(false);
    }
}
