/*
 * Wraps each server request made through clients from the factory and turns its outcome into a
 * success flag with a resource key, an empty result or a logged error, catching exceptions instead
 * of passing them to callers. The longer calls mark themselves with the shared Processing flag.
 * Login reads that flag to refuse to start, and the idle-timer handler reads it to hold the timer
 * back. An HTTP 401 from most requests is turned into a LogoutMessage, which this class receives
 * itself: it clears IsLoggedIn and the client token, and the list, search and quota calls then
 * return empty until Login succeeds again. The upload path is ProcessData: it packs the data
 * block, submits it, stores the returned Key, polls until the result zip downloads, refreshes the
 * quota and extracts the zip into the temp folder as the block's ResultPath.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Utility;
using Microsoft.Extensions.Logging;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace Rentenia.Models.Data {
    // 应用程序层逻辑

    // 全局的一个单例服务
    // 因为是CommunityToolkit.Mvvm.Messaging.IRecipient，内部有一个逻辑，自动注册消息类型，会自动执行所有实现了这个接口的类的Receive方法
    public class ServerHandler : ObservableRecipient, IServerHandler, IRecipient<LogoutMessage>, IRecipient<IdleTimerTickMessage> {
        /// <summary>
        /// Set true on entry and false in a finally block by the download, process, delete,
        /// password and login calls; Login reads it to refuse to start, and the idle-timer handler
        /// reads it on each tick.
        /// </summary>
        private bool _processing;


        /// <summary>
        /// Gates CheckServerJobList, SearchData and UpdateDongleInfo, which return at once while it
        /// is false; only a successful Login sets it, and only a received LogoutMessage clears it.
        /// </summary>
        private bool _isLoggedIn;
        /// <summary>
        /// Last quota the server reported through UpdateDongleInfo; it keeps its previous value
        /// whenever that refresh fails.
        /// </summary>
        private int _quota;

        private readonly ILogger _logger;
        /// <summary>
        /// One permit, so CheckServerJobList and SearchData run one request at a time; each takes
        /// it before its request and gives it back in finally, so a failed request cannot leave it
        /// held.
        /// </summary>
        private readonly SemaphoreSlim _updatingPatientList = new(1, 1);
        private readonly RenteniaHttpClientFactory? _renteniaHttpClientFactory;
        /// <summary>
        /// With CheckResultRetryTime at 5000 ms, ten counted failures in ProcessData add up to 10 ×
        /// 5000 = 50 seconds of waiting before the TimeoutException is thrown.
        /// </summary>
        private const int CheckResultRetryCount = 10;
        private const int CheckResultRetryTime = 5000;

        public bool Processing {
            get {
                return _processing;
            }
            // SetProperty raises PropertyChanged only when the value actually changes, so bound
            // views can follow the busy state.
            set => SetProperty(ref _processing, value);
        }

        public bool IsLoggedIn {
            get {
                return _isLoggedIn;
            }
            private set => SetProperty(ref _isLoggedIn, value);
        }



        public int Quota {
            get {
                return _quota;
            }
            private set => SetProperty(ref _quota, value);
        }


        /// <summary>
        /// RegisterAll subscribes this instance to both LogoutMessage and IdleTimerTickMessage on
        /// the weak-reference messenger, which does not keep it alive by itself, so the handlers
        /// only fire while something else holds the instance.
        /// </summary>
        public ServerHandler(ILogger logger, RenteniaHttpClientFactory renteniaHttpClientFactory) {
            this._logger = logger;
            this._renteniaHttpClientFactory = renteniaHttpClientFactory;
            WeakReferenceMessenger.Default.RegisterAll(this);
        }


        /// <summary>
        /// Used by the cancellation paths of ProcessData, DownloadArchive and DownloadSorted. The
        /// request takes no token, so it still goes out after the caller's token has been
        /// cancelled, and every failure, a 401 included, is only logged.
        /// </summary>
        public async Task Cancel(string key) {
            if (string.IsNullOrEmpty(key)) {
                _logger.LogWarning("Key is invalid, cannot cancel job");
                return;
            }

            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var serverResponseJson = await renteniaHttpClient.Cancel(key).ConfigureAwait(false);
                _logger.LogInformation($"Cancel request response is {serverResponseJson}");
            } catch (Exception e) {
                _logger.LogError(e, "Error canceling data");
            }
        }

        /// <summary>
        /// Returns nothing to the caller: a 401 sends a LogoutMessage, and any other failure is
        /// only logged with the report id.
        /// </summary>
        public async Task DeleteReport(string key, int id) {
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var serverResponseJson = await renteniaHttpClient.DeleteReport(key, id).ConfigureAwait(false);
                _logger.LogInformation($"DeleteReport response is {serverResponseJson}");
            } catch (Exception e) {
                if (e is HttpRequestException { StatusCode: HttpStatusCode.Unauthorized }) {
                    WeakReferenceMessenger.Default.Send(new LogoutMessage());
                }
                _logger.LogError(e, "Error DeleteReport {id}", id);
            }
        }

        /// <summary>
        /// Downloads and unpacks the result zip for a block whose Key is already set. Success
        /// returns true with an empty key; an empty Key or any failure returns ProcessingError, or
        /// ServerUnauthorizedError after a logout on a 401.
        /// </summary>
        public async Task<(bool, string)> DownloadData(DataBlock dataBlock) {
            if (string.IsNullOrEmpty(dataBlock.Key)) {
                return (false, "ProcessingError");
            }

            // Set before the ResultPath check, so even that quick return goes through the finally
            // that clears it.
            Processing = true;
            var messageKey = string.Empty;
            try {
                // Other messages could have downloaded the data
                if (!string.IsNullOrEmpty(dataBlock.ResultPath)) {
                    return (true, messageKey);
                }

                // Example: Key "abc" downloads to TempFolder/abc.zip and extracts to
                // TempFolder/abc, the same paths ProcessData builds, so either method finds the
                // other's output.
                var zipFile = dataBlock.Key + ".zip";
                var savePath = Path.Combine(ServiceConfigurations.TempFolder, zipFile);
                var outPath = Path.Combine(ServiceConfigurations.TempFolder, dataBlock.Key);
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                // CancellationToken.None means the caller cannot cancel this download.
                await renteniaHttpClient.CheckResult(dataBlock.Key, savePath, CancellationToken.None).ConfigureAwait(false);

                // This ExtractToDirectory overload throws when a target file already exists, so a
                // folder left by an earlier run is removed first.
                if (Directory.Exists(outPath)) {
                    Directory.Delete(outPath, true);
                }

                ZipFile.ExtractToDirectory(savePath, outPath);
                // Set only after extraction succeeds; a failure leaves ResultPath empty, so the
                // early return above lets a later call try again.
                dataBlock.ResultPath = outPath;

                return (true, messageKey);
            } catch (HttpRequestException httpRequestException) {
                if (httpRequestException.StatusCode == HttpStatusCode.Unauthorized) {
                    messageKey = "ServerUnauthorizedError";
                    WeakReferenceMessenger.Default.Send(new LogoutMessage());
                } else {
                    messageKey = "ProcessingError";
                }

                _logger.LogError(httpRequestException, "Error processing data");
                return (false, messageKey);
            } catch (Exception exception) {
                _logger.LogError(exception, "Error processing data");
                messageKey = "ProcessingError";
                return (false, messageKey);
            } finally {
                Processing = false;
            }
        }

        /// <summary>
        /// A non-zero Code from the upload or from a not-ready reply returns the matching
        /// ServerError key, cancellation also asks the server to stop the job, and every other
        /// failure, the final timeout included, returns ProcessingError or ServerUnauthorizedError.
        /// </summary>
        public virtual async Task<(bool, string)> ProcessData(DataBlock dataBlock, CancellationToken token) {
            Processing = true;
            var messageKey = string.Empty;
            try {
                // Pack runs first, and the upload then sends the file named by dataBlock.ZipPath.
                await dataBlock.Pack(token).ConfigureAwait(false);

                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var processDataResponseJson = await renteniaHttpClient.ProcessData(dataBlock.ZipPath, token).ConfigureAwait(false);
                // The upload itself was refused, so it returns at once; no Key has been stored on
                // the block yet.
                if (processDataResponseJson.Code != 0) {
                    return (false, GetErrorMessage(processDataResponseJson.ErrorNumber));
                }

                // Stored before polling so that the OperationCanceledException handler can pass it
                // to Cancel.
                dataBlock.Key = processDataResponseJson.Key;
                var retry = 0;
                // Only exceptions other than ResultNotReadyException and a 401 count toward the ten
                // retries; a 401 ends the loop and logs out below.
                // A result that is not ready just waits 5 seconds and polls again, so a server
                // that keeps answering "not ready" with Code 0 keeps this loop going until the
                // token is cancelled.
                while (retry < CheckResultRetryCount) {
                    try {
                        // Each attempt takes a fresh client from the factory instead of reusing
                        // the one from the upload.
                        renteniaHttpClient = _renteniaHttpClientFactory.Create();
                        var zipFile = dataBlock.Key + ".zip";
                        var savePath = Path.Combine(ServiceConfigurations.TempFolder, zipFile);
                        // Example: if the token is cancelled while CheckResult runs, the general
                        // catch below counts a retry, but its Task.Delay sees the cancelled token
                        // and throws. That exception reaches the outer OperationCanceledException
                        // handler, so the server is still asked to cancel the job.
                        await renteniaHttpClient.CheckResult(dataBlock.Key, savePath, token).ConfigureAwait(false);
                        // Refreshes Quota once the result is downloaded; it logs and swallows its
                        // own errors, so a failure here does not lose the downloaded result.
                        await UpdateDongleInfo();
                        var outPath = Path.Combine(ServiceConfigurations.TempFolder, dataBlock.Key);
                        // Files left by a failed earlier extraction are overwritten, and ResultPath
                        // is set only after a complete extraction, so DownloadData's early return
                        // never sees a half-extracted folder.
                        ZipFile.ExtractToDirectory(savePath, outPath, true);
                        dataBlock.ResultPath = outPath;

                        return (true, messageKey);
                    } catch (ResultNotReadyException e) {
                        if (e.ServerResponseJson.Code != 0) {
                            return (false, GetErrorMessage(e.ServerResponseJson.ErrorNumber));
                        }
                        await Task.Delay(CheckResultRetryTime, token);
                    } catch (Exception e) when (e is not HttpRequestException { StatusCode: HttpStatusCode.Unauthorized }) {
                        // Each counted failure is logged with its exception before the 5-second
                        // wait.
                        retry++;
                        _logger.LogWarning(e, "Error checking result, try again in 5 seconds");
                        await Task.Delay(CheckResultRetryTime, token);
                    }
                }
                // Reached only after ten counted failures; the general handler below turns this
                // TimeoutException into ProcessingError.
                throw new TimeoutException();
                
            } catch (OperationCanceledException) {
                await Cancel(dataBlock.Key);
                return (false, "ProcessingError");
            } catch (HttpRequestException httpRequestException) {
                if (httpRequestException.StatusCode == HttpStatusCode.Unauthorized) {
                    messageKey = "ServerUnauthorizedError";
                    WeakReferenceMessenger.Default.Send(new LogoutMessage());
                } else {
                    messageKey = "ProcessingError";
                }

                _logger.LogError(httpRequestException, "Error processing data");
                return (false, messageKey);
            } catch (Exception exception) {
                _logger.LogError(exception, "Error processing data");
                messageKey = "ProcessingError";
                return (false, messageKey);
            } finally {
                Processing = false;
            }
        }

        /// <summary>
        /// Downloads one report to savePath. Success returns DownloadReportSuccess, and
        /// cancellation or any non-401 failure returns ExportFailed; no cancel request is sent to
        /// the server here.
        /// </summary>
        public async Task<(bool, string)> DownloadReport(string key, int id, string savePath,
            CancellationToken token) {
            Processing = true;
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                await renteniaHttpClient.DownloadReport(key, id, savePath, token).ConfigureAwait(false);

                return (true, "DownloadReportSuccess");
            } catch (OperationCanceledException) {
                return (false, "ExportFailed");
            } catch (HttpRequestException httpRequestException) {
                string messageKey;
                if (httpRequestException.StatusCode == HttpStatusCode.Unauthorized) {
                    messageKey = "ServerUnauthorizedError";
                    WeakReferenceMessenger.Default.Send(new LogoutMessage());
                } else {
                    messageKey = "ExportFailed";
                }

                _logger.LogError(httpRequestException, nameof(DownloadReport));
                return (false, messageKey);
            } catch (Exception exception) {
                _logger.LogError(exception, nameof(DownloadReport));
                return (false, "ExportFailed");
            } finally {
                Processing = false;
            }
        }

        
        /// <summary>
        /// Downloads the archive for key to savePath. When the token fires, it asks the server to
        /// cancel the job and deletes the partly written file.
        /// </summary>
        public async Task<(bool, string)> DownloadArchive(string key, string savePath,
            CancellationToken token) {
            if (string.IsNullOrEmpty(key)) {
                return (false, "ProcessingError");
            }

            Processing = true;
            var messageKey = string.Empty;
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                await renteniaHttpClient.DownloadArchive(key, savePath, token).ConfigureAwait(false);

                return (true, messageKey);
            } catch (OperationCanceledException) {
                // Cancel handles its own exceptions, so the file delete after it still runs, and a
                // failed delete is only logged.
                await Cancel(key);
                try {
                    File.Delete(savePath);
                } catch (Exception e) {
                    _logger.LogError(e, "Cannot delete {path}", savePath);
                }

                return (false, "ProcessingError");
            } catch (HttpRequestException httpRequestException) {
                if (httpRequestException.StatusCode == HttpStatusCode.Unauthorized) {
                    messageKey = "ServerUnauthorizedError";
                    WeakReferenceMessenger.Default.Send(new LogoutMessage());
                } else {
                    messageKey = "ProcessingError";
                }

                _logger.LogError(httpRequestException, "Error DownloadArchive");
                return (false, messageKey);
            } catch (Exception exception) {
                _logger.LogError(exception, "Error DownloadArchive");
                messageKey = "ProcessingError";
                return (false, messageKey);
            } finally {
                Processing = false;
            }
        }

        /// <summary>
        /// Same flow as DownloadArchive but through the client's DownloadSorted request, with the
        /// same cancel request and deletion of the partly written file.
        /// </summary>
        public async Task<(bool, string)> DownloadSorted(string key, string savePath,
            CancellationToken token) {
            if (string.IsNullOrEmpty(key)) {
                return (false, "ProcessingError");
            }

            Processing = true;
            var messageKey = string.Empty;
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                await renteniaHttpClient.DownloadSorted(key, savePath, token).ConfigureAwait(false);

                return (true, messageKey);
            } catch (OperationCanceledException) {
                await Cancel(key);
                try {
                    File.Delete(savePath);
                } catch (Exception e) {
                    _logger.LogError(e, "Cannot delete {path}", savePath);
                }

                return (false, "ProcessingError");
            } catch (HttpRequestException httpRequestException) {
                if (httpRequestException.StatusCode == HttpStatusCode.Unauthorized) {
                    messageKey = "ServerUnauthorizedError";
                    WeakReferenceMessenger.Default.Send(new LogoutMessage());
                } else {
                    messageKey = "ProcessingError";
                }

                _logger.LogError(httpRequestException, "Error DownloadSorted");
                return (false, messageKey);
            } catch (Exception exception) {
                _logger.LogError(exception, "Error DownloadSorted");
                messageKey = "ProcessingError";
                return (false, messageKey);
            } finally {
                Processing = false;
            }
        }

        /// <summary>
        /// A null id is rejected before Processing is set. The id goes to the server as its decimal
        /// string, so 42 is sent as "42".
        /// </summary>
        public async Task<(bool, string)> DeleteData(int? id, CancellationToken token) {
            if (id == null) {
                return (false, "ProcessingError");
            }

            Processing = true;
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var serverResponseJson = await renteniaHttpClient.DeleteData(id.ToString()!, token).ConfigureAwait(false);
                // A refusal comes back as a reply with a non-zero Code rather than an exception,
                // so it is mapped here through GetErrorMessage using the reply's ErrorNumber.
                if (serverResponseJson.Code != 0) {
                    return (false, GetErrorMessage(serverResponseJson.ErrorNumber));
                }

                return (true, "DeleteSuccess");
            } catch (OperationCanceledException) {
                return (false, "ProcessingError");
            } catch (HttpRequestException httpRequestException) {
                string messageKey;
                if (httpRequestException.StatusCode == HttpStatusCode.Unauthorized) {
                    messageKey = "ServerUnauthorizedError";
                    WeakReferenceMessenger.Default.Send(new LogoutMessage());
                } else {
                    messageKey = "ProcessingError";
                }

                _logger.LogError(httpRequestException, "Error DeleteData");
                return (false, messageKey);
            } catch (Exception exception) {
                _logger.LogError(exception, "Error DeleteData");
                return (false, "ProcessingError");
            } finally {
                Processing = false;
            }
        }


        /// <summary>
        /// Sends DeleteHistory for key and follows the same result keys as DeleteData:
        /// DeleteSuccess, the ServerError key for a refusal, or ProcessingError.
        /// </summary>
        public async Task<(bool, string)> DeleteHistory(string key, CancellationToken token) {
            if (string.IsNullOrEmpty(key)) {
                return (false, "ProcessingError");
            }

            Processing = true;
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var serverResponseJson = await renteniaHttpClient.DeleteHistory(key, token).ConfigureAwait(false);
                if (serverResponseJson.Code != 0) {
                    return (false, GetErrorMessage(serverResponseJson.ErrorNumber));
                }

                return (true, "DeleteSuccess");
            } catch (OperationCanceledException) {
                return (false, "ProcessingError");
            } catch (HttpRequestException httpRequestException) {
                string messageKey;
                if (httpRequestException.StatusCode == HttpStatusCode.Unauthorized) {
                    messageKey = "ServerUnauthorizedError";
                    WeakReferenceMessenger.Default.Send(new LogoutMessage());
                } else {
                    messageKey = "ProcessingError";
                }

                _logger.LogError(httpRequestException, "Error DeleteData");
                return (false, messageKey);
            } catch (Exception exception) {
                _logger.LogError(exception, "Error DeleteData");
                return (false, "ProcessingError");
            } finally {
                Processing = false;
            }
        }

        /// <summary>
        /// Takes no token, so it cannot be cancelled. A refusal returns its ServerError key, and a
        /// 401 logs the user out like any other request.
        /// </summary>
        public async Task<(bool, string)> EditPassword(string oldPassword, string newPassword) {
            Processing = true;
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var serverResponseJson = await renteniaHttpClient.EditPassword(oldPassword, newPassword).ConfigureAwait(false);
                if (serverResponseJson.Code != 0) {
                    return (false, GetErrorMessage(serverResponseJson.ErrorNumber));
                }

                return (true, "EditPasswordSuccess");
            } catch (HttpRequestException httpRequestException) {
                string messageKey;
                if (httpRequestException.StatusCode == HttpStatusCode.Unauthorized) {
                    messageKey = "ServerUnauthorizedError";
                    WeakReferenceMessenger.Default.Send(new LogoutMessage());
                } else {
                    messageKey = "ProcessingError";
                }

                _logger.LogError(httpRequestException, "Error processing data");
                return (false, messageKey);
            } catch (Exception exception) {
                _logger.LogError(exception, "Error processing data");
                return (false, "ProcessingError");
            } finally {
                Processing = false;
            }
        }

        /// <summary>
        /// Returns an empty list and 0 when logged out or on any error; this method never throws.
        /// </summary>
        public async Task<(List<ServerJobData>, int)> CheckServerJobList(int limit, int offset) {
            // An empty list and a zero count are what the early return and every failure give
            // back; on success, count comes from the server's Count field, separate from the
            // number of items in the page.
            var resultList = new List<ServerJobData>();
            var count = 0;

            // Logged out or quitting or not connected to the server
            if (!IsLoggedIn) {
                return (resultList, count);
            }

            // Shared with the other list request, so calls that come too close wait their turn.
            await _updatingPatientList.WaitAsync().ConfigureAwait(false);
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var serverJobListResponse = await renteniaHttpClient.CheckServerJobList(limit, offset).ConfigureAwait(false);
                // Thrown only to reach the catch below, which logs it; the caller still gets the
                // empty list and 0, not an error key.
                if (serverJobListResponse.Code != 0) {
                    throw new Exception(GetErrorMessage(serverJobListResponse.Code));
                }

                resultList.AddRange(serverJobListResponse.DataList);
                count = serverJobListResponse.Count;
            } catch (Exception exception) {
                _logger.LogError(exception, "Error updating patient list");
            } finally {
                _updatingPatientList.Release();
            }

            return (resultList, count);
        }

        /// <summary>
        /// Same login guard, lock and error handling as CheckServerJobList, with the query in json
        /// sent in place of limit and offset.
        /// </summary>
        public async Task<(List<ServerJobData>, int)> SearchData(SearchQueryJson json) {
            var resultList = new List<ServerJobData>();
            var count = 0;

            // Logged out or quitting or not connected to the server
            if (!IsLoggedIn) {
                return (resultList, count);
            }

            // Shared with the other list request, so calls that come too close wait their turn.
            await _updatingPatientList.WaitAsync().ConfigureAwait(false);
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var serverJobListResponse = await renteniaHttpClient.SearchData(json).ConfigureAwait(false);
                if (serverJobListResponse.Code != 0) {
                    throw new Exception(GetErrorMessage(serverJobListResponse.Code));
                }

                resultList.AddRange(serverJobListResponse.DataList);
                count = serverJobListResponse.Count;
            } catch (Exception exception) {
                _logger.LogError(exception, "Error SearchData");
            } finally {
                _updatingPatientList.Release();
            }

            return (resultList, count);
        }

        /// <summary>
        /// Any failure, a 401 included, is only logged and sends no logout; the empty list then
        /// stands for both no reports and a failed request.
        /// </summary>
        public async Task<List<ReportItem>> GetReportList(string key) {
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                return await renteniaHttpClient.GetReportList(key).ConfigureAwait(false);
            } catch (Exception exception) {
                _logger.LogError(exception, "Error GetReportList");
            }

            return new List<ReportItem>();
        }

        /// <summary>
        /// Returns a resource key, not text: code 5 becomes "ServerError5" if the application
        /// resources hold that key, otherwise "ServerErrorUnknown". It logs the code on every call
        /// and reads Application.Current, so it expects the WPF application to be running.
        /// </summary>
        private string GetErrorMessage(int code) {
            _logger.LogError($"Server error, errno = {code}");
            var index = $"ServerError{code}";
            var resource = Application.Current.TryFindResource(index);
            if (resource == null) {
                return "ServerErrorUnknown";
            }
            return index;
        }

        /// <summary>
        /// Does nothing while logged out, which is why Login sets IsLoggedIn before calling it. A
        /// non-zero Code is thrown with the server's message only so that it is logged, leaving
        /// Quota unchanged.
        /// </summary>
        public async Task UpdateDongleInfo() {
            if (!IsLoggedIn) {
                return;
            }

            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var response = await renteniaHttpClient.UpdateDongleInfo().ConfigureAwait(false);
                if (response.Code != 0) {
                    throw new Exception(response.Msg);
                }

                Quota = response.Quota;
            } catch (Exception exception) {
                _logger.LogError(exception, "Error GetDongleInfo");
            }
        }

        /// <summary>
        /// Code -1 returns null without logging; other non-zero codes and exceptions are logged and
        /// also return null, so null covers both no notice and an error.
        /// </summary>
        public async Task<ServerNotice?> GetNotice() {
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var response = await renteniaHttpClient.GetNotice().ConfigureAwait(false);
                // No notice
                if (response.Code == -1) {
                    return null;
                }
                if (response.Code != 0) {
                    throw new Exception(GetErrorMessage(response.Code));
                }

                return response.Notice;
            } catch (Exception exception) {
                _logger.LogError(exception, "Error updating ServerNotice");
            }

            return null;
        }

        /// <summary>
        /// Same -1 convention as GetNotice: -1 gives an empty list quietly, while errors are logged
        /// and also give an empty list.
        /// </summary>
        public async Task<List<SeriesGroup>> GetSeriesGroupList(string key) {
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var seriesGroupPreviewJson = await renteniaHttpClient.GetSeriesGroupList(key).ConfigureAwait(false);
                if (seriesGroupPreviewJson.Code == -1) {
                    return new List<SeriesGroup>();
                }

                if (seriesGroupPreviewJson.Code != 0) {
                    throw new Exception(GetErrorMessage(seriesGroupPreviewJson.Code));
                }

                return seriesGroupPreviewJson.SeriesGroupList;
            } catch (Exception exception) {
                _logger.LogError(exception, "Error GetSeriesGroupList");
            }

            return new List<SeriesGroup>();
        }

        /// <summary>
        /// Two requests in order: the series choice for key, then Start for the same key, sent only
        /// if the choice was accepted. Either refusal returns its ServerError key. This call does
        /// not touch Processing.
        /// </summary>
        public async Task<(bool, string)> SelectSeries(string key, List<string> series) {
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var serverResponseJson = await renteniaHttpClient.SelectSeries(key, series).ConfigureAwait(false);
                if (serverResponseJson.Code != 0) {
                    return (false, GetErrorMessage(serverResponseJson.ErrorNumber));
                }

                renteniaHttpClient = _renteniaHttpClientFactory.Create();
                serverResponseJson = await renteniaHttpClient.Start(key).ConfigureAwait(false);
                if (serverResponseJson.Code != 0) {
                    return (false, GetErrorMessage(serverResponseJson.ErrorNumber));
                }

                return (true, "SelectSeriesSuccess");
            } catch (HttpRequestException httpRequestException) {
                string messageKey;
                if (httpRequestException.StatusCode == HttpStatusCode.Unauthorized) {
                    messageKey = "ServerUnauthorizedError";
                    WeakReferenceMessenger.Default.Send(new LogoutMessage());
                } else {
                    messageKey = "ProcessingError";
                }

                _logger.LogError(httpRequestException, "Error SelectSeries");
                return (false, messageKey);
            } catch (Exception exception) {
                _logger.LogError(exception, "Error SelectSeries");
                return (false, "ProcessingError");
            }
        }

        /// <summary>
        /// Asks the server to apply the chosen module, then downloads the report with the returned
        /// ReportId to fileName. Only the download gets the token; a cancelled download is not an
        /// HttpRequestException, so it lands in the general catch as ExportFailed.
        /// </summary>
        public async Task<(bool, string)> SelectReportModule(string fileName, SelectReportModuleJson json,
            CancellationToken token) {

            try {
                // 发送选择模板指令
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var reportIdJson = await renteniaHttpClient.SelectReportModule(json).ConfigureAwait(false);


                renteniaHttpClient = _renteniaHttpClientFactory.Create();
                // 下载报告
                await renteniaHttpClient.DownloadReport(json.Key, reportIdJson.ReportId, fileName, token).ConfigureAwait(false);
                return (true, "DownloadReportSuccess");
            } catch (SelectReportModuleFailedException e) {
                return (false, GetErrorMessage(e.ErrorNumber));
            } catch (HttpRequestException httpRequestException) {
                string messageKey;
                if (httpRequestException.StatusCode == HttpStatusCode.Unauthorized) {
                    messageKey = "ServerUnauthorizedError";
                    WeakReferenceMessenger.Default.Send(new LogoutMessage());
                } else {
                    messageKey = "ExportFailed";
                }

                _logger.LogError(httpRequestException, "Error ReportModule");
                return (false, messageKey);
            } catch (Exception exception) {
                _logger.LogError(exception, "Error ReportModule");
                return (false, "ExportFailed");
            }
        }

        /// <summary>
        /// Sends PushToPacs for report id under key; a refusal returns the ServerError key, and
        /// success returns PushToPacsSuccess.
        /// </summary>
        public async Task<(bool, string)> PushToPacs(string key, int id) {
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var serverResponseJson = await renteniaHttpClient.PushToPacs(key, id).ConfigureAwait(false);
                if (serverResponseJson.Code != 0) {
                    return (false, GetErrorMessage(serverResponseJson.ErrorNumber));
                }

                return (true, "PushToPacsSuccess");
            } catch (HttpRequestException httpRequestException) {
                string messageKey;
                if (httpRequestException.StatusCode == HttpStatusCode.Unauthorized) {
                    messageKey = "ServerUnauthorizedError";
                    WeakReferenceMessenger.Default.Send(new LogoutMessage());
                } else {
                    messageKey = "ProcessingError";
                }

                _logger.LogError(httpRequestException, "Error PushToPacs");
                return (false, messageKey);
            } catch (Exception exception) {
                _logger.LogError(exception, "Error PushToPacs");
                return (false, "ProcessingError");
            }
        }

        /// <summary>
        /// Same -1 convention as GetNotice: -1 gives null quietly, while errors are logged and also
        /// give null.
        /// </summary>
        public async Task<DicomNodeInfo?> GetDicomNodeInfo() {
            try {
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                var response = await renteniaHttpClient.GetDicomNodeInfo().ConfigureAwait(false);
                if (response.Code == -1) {
                    return null;
                }
                if (response.Code != 0) {
                    throw new Exception(GetErrorMessage(response.Code));
                }

                return response.Dicom;
            } catch (Exception exception) {
                _logger.LogError(exception, "Error updating ServerNotice");
            }

            return null;
        }


        /// <summary>
        /// Unlike the other calls, this returns display text, not a resource key: an empty string
        /// on success, otherwise the localized message. It refuses while any Processing call is
        /// running, not only another login.
        /// </summary>
        public async Task<string> Login(string username, string password) {
            if (Processing) {
                return (string) Application.Current.TryFindResource("LoginError");
            }

            Processing = true;
            var message = string.Empty;
            try {
                _logger.LogInformation("Sending post request");
                var renteniaHttpClient = _renteniaHttpClientFactory!.Create();
                await renteniaHttpClient.Login(username, password).ConfigureAwait(false);
                // Set before UpdateDongleInfo, which returns without sending a request while
                // IsLoggedIn is false.
                IsLoggedIn = true;
                await UpdateDongleInfo();
            } catch (LoginErrorException exception) {
                // Uses the ServerError text for the reply's ErrorNumber and falls back to the
                // LoginError text when no such resource exists.
                message = (string)Application.Current.TryFindResource($"ServerError{exception.ServerResponseJson.ErrorNumber}") ?? (string)Application.Current.TryFindResource("LoginError");

                // For error number 10021, the text is used as a format string, filled with the
                // reply's Count as {0} and Seconds as {1}.
                if (exception.ServerResponseJson.ErrorNumber == 10021) {
                    message = string.Format(message, exception.ServerResponseJson.Count, exception.ServerResponseJson.Seconds);
                }
            } catch (HttpRequestException httpRequestException) {
                _logger.LogError(httpRequestException, "HttpRequestException while logging in");
                // A 401 here gets the IncorrectPasswordError text and sends no LogoutMessage; a
                // SocketException as the inner exception gets SocketExceptionError, and anything
                // else gets LoginError.
                if (httpRequestException.StatusCode == HttpStatusCode.Unauthorized) {
                    _logger.LogError(httpRequestException, "Incorrect password");
                    message = (string)Application.Current.TryFindResource("IncorrectPasswordError");
                } else if (httpRequestException.InnerException is SocketException) {
                    _logger.LogError(httpRequestException, "SocketException");
                    message = (string)Application.Current.TryFindResource("SocketExceptionError");
                } else {
                    message = (string)Application.Current.TryFindResource("LoginError");
                }
            } catch (Exception exception) {
                _logger.LogError(exception, "Error logging in");
                message = (string)Application.Current.TryFindResource("LoginError");
            } finally {
                Processing = false;
            }

            return message;
        }

        /// <summary>
        /// Logout is message-driven, so any handler that sees a 401 triggers it. Clearing the
        /// static token affects every RenteniaHttpClient, not just one instance.
        /// </summary>
        public void Receive(LogoutMessage message) {
            IsLoggedIn = false;
            RenteniaHttpClient.ClearToken();
        }

        /// <summary>
        /// While any call has Processing set, each tick asks the sender's IdleTimer to reset, so
        /// the timer does not run out during a long operation; when nothing is processing, the tick
        /// is left alone.
        /// </summary>
        public void Receive(IdleTimerTickMessage message) {
            if (Processing) {
                message.IdleTimer.ResetTimer();
            }
        }
    }
}
