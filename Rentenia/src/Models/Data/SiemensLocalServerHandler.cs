/*
 * Runs a local command-line tool on a data block's input folder and answers the other
 * IServerHandler calls with fixed results such as ServerErrorUnknown failures, empty lists, null
 * or no-ops. ProcessData reads input_dir, post_label_delay and label_duration from the block's
 * argument dictionary and builds an output folder path under the temp folder from the block key.
 * It then starts command_line.exe from the ixmezo_command_line folder beside the assembly. The
 * tool's stdout and stderr lines are streamed into the logger. On exit code zero the block's
 * ResultPath is set to the result subfolder; other failures report false with an error key.
 */
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
namespace Rentenia.Models.Data;

#pragma warning disable
internal class SiemensLocalServerHandler : IServerHandler
{
    private readonly ILogger _logger;

    public event PropertyChangedEventHandler? PropertyChanged;
    public event PropertyChangingEventHandler? PropertyChanging;

    #region IServerHandler
    /// <summary>
    /// Processing is a plain settable flag, while IsLoggedIn is fixed at true and Quota at zero, so
    /// callers never have to log in here.
    /// </summary>
    public bool Processing { get; set; } = false;
    public bool IsLoggedIn { get; } = true;
    public int Quota { get; } = 0;
    #endregion


    public SiemensLocalServerHandler(ILogger logger)
    {
        _logger = logger;
    }

    public async Task<(bool, string)> ProcessData(DataBlock dataBlock, CancellationToken token)
    {
        // Each data block gets its own output folder under the temp folder, named by its key; a
        // block without one (nothing is uploaded here) is given a time stamp.
        if (string.IsNullOrEmpty(dataBlock.Key)) dataBlock.Key = DateTime.Now.ToString("yyyyMMddHHmmssffff");
        // For the key "abc" this gives TempFolder/abc, with the PDF written to
        // TempFolder/abc/output.pdf and the result read from TempFolder/abc/result.
        var outputPath = Path.Combine(ServiceConfigurations.TempFolder, dataBlock.Key);
        // Saved before anything changes so the finally block can put it back; the current
        // directory is process-wide, so other code running meanwhile also sees the tool folder.
        var prevWorkingDirectory = Environment.CurrentDirectory;
        // Checked before the try, so this early return skips the finally block, which is fine
        // because the working directory has not been changed yet.
        if (dataBlock.ArgsDict == null)
        {
            return (false, "ServerErrorUnknown");
        }
        try
        {

            // The dictionary indexer throws KeyNotFoundException when input_dir, post_label_delay
            // or label_duration is missing; the catch below turns that into ServerErrorUnknown.
            var inputDir = dataBlock.ArgsDict["input_dir"];
            _logger.LogInformation("Input dir: {path}",inputDir);
            var inputDirInfo = new DirectoryInfo(inputDir);
            if (!inputDirInfo.Exists)
            {
                return (false, "InvalidInputDirectoryError");
            }
            LogDirInfo(inputDirInfo);
            var appDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var exeDir = Path.Join(appDir, "ixmezo_command_line");
            _logger.LogInformation("Attempting to find exe in {path}", exeDir);
            // The tool is started by its bare file name, so it has to be found through the working
            // directory set here, and it also runs with that folder as its own working directory.
            Environment.CurrentDirectory = exeDir;
            using var process = new Process();
            process.StartInfo.FileName = "command_line.exe";
            // This string is only logged; the process receives its arguments from ArgumentList
            // below.
            var args = $"--input_dir {inputDir} --post_label_delay {dataBlock.ArgsDict["post_label_delay"]} --label_duration {dataBlock.ArgsDict["label_duration"]} --tmp_dir {outputPath} --output_pdf_path {Path.Join(outputPath, "output.pdf")}";
            _logger.LogInformation("Args is :{args}", args);
            // ArgumentList quotes each entry separately, so an input or temp path containing
            // spaces still reaches the tool as a single argument.
            foreach (var arg in new[] { "--input_dir", inputDir, "--post_label_delay", dataBlock.ArgsDict["post_label_delay"], "--label_duration", dataBlock.ArgsDict["label_duration"], "--tmp_dir", outputPath, "--output_pdf_path", Path.Join(outputPath, "output.pdf") })
                process.StartInfo.ArgumentList.Add(arg);
            // Redirecting output requires UseShellExecute to be false, and CreateNoWindow keeps a
            // console window from appearing.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            // The handlers are attached before Start, and the reads begin right after it, so the
            // pipes are drained while the tool runs and a full output buffer cannot stall it.
            process.OutputDataReceived += OutputDataReceived;
            process.ErrorDataReceived += ErrorDataReceived;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // When the token is cancelled the tool is killed and this throws, and the catch reports
            // ServerErrorUnknown.
            try
            {
                await process.WaitForExitAsync(token);
            }
            catch (OperationCanceledException)
            {
                // Kill(true) ends the whole process tree, including any child processes the tool
                // started.
                process.Kill(true);
                throw;
            }
            // A nonzero exit code is thrown into the catch below, so it is reported the same way
            // as any other failure.
            if (process.ExitCode != 0) throw new Exception($"Exit code is {process.ExitCode}");
            process.Close();
            // ResultPath is set only on this success path; on failure the block keeps its previous
            // value.
            dataBlock.ResultPath = Path.Join(outputPath, "result");
       }
       catch(Exception ex)
       {
           _logger.LogError(ex, "Error in ProcessData:");
           return (false, "ServerErrorUnknown");
        }
        finally
        {
            Environment.CurrentDirectory = prevWorkingDirectory;
        }
        return (true, "");
    }

    /// <summary>
    /// Logs how many subfolders and files the folder has, then the names of at most the first ten
    /// of each.
    /// </summary>
    private void LogDirInfo(DirectoryInfo dirInfo)
    {
        var infos = dirInfo.GetDirectories();
        _logger.LogInformation("Sub directory count = {count}, logging first {n}", infos.Length, 10);
        for (int i = 0; i < Math.Min(infos.Length, 10); i++)
        {
            _logger.LogInformation(infos[i].Name);
        }
        var filesInfos = dirInfo.GetFiles();
        _logger.LogInformation("Sub directory count = {count}, logging first {n}", filesInfos.Length,  10);
        for (int i = 0; i < Math.Min(filesInfos.Length, 10); i++)
        {
            _logger.LogInformation(filesInfos[i].Name);
        }
    }

    /// <summary>
    /// Each stdout line is logged at information level and each stderr line at error level.
    /// </summary>
    private void OutputDataReceived(object sendingProcess, DataReceivedEventArgs outLine)
    {
        _logger.LogInformation(outLine.Data);
    }

    private void ErrorDataReceived(object sendingProcess, DataReceivedEventArgs outLine)
    {
        _logger.LogError(outLine.Data);
    }



    /// <summary>
    /// The download, delete, password and selection calls do no work here and return the generic
    /// failure pair at once.
    /// </summary>
    public Task<(bool, string)> DownloadData(DataBlock dataBlock)
    {
        return Task.FromResult((false, "ServerErrorUnknown"));
    }

    public Task<(bool, string)> DownloadReport(string key, int id, string savePath, CancellationToken token)
    {
        return Task.FromResult((false, "ServerErrorUnknown"));
    }

    public Task<(bool, string)> EditPassword(string oldPassword, string newPassword)
    {
        return Task.FromResult((false, "ServerErrorUnknown"));
    }

    /// <summary>
    /// The listing and search calls return empty results with a total count of zero.
    /// </summary>
    public Task<(List<ServerJobData>, int)> CheckServerJobList(int limit, int offset)
    {
        return Task.FromResult((new List<ServerJobData>(), 0));
    }

    public Task<(List<ServerJobData>, int)> SearchData(SearchQueryJson json)
    {
        return Task.FromResult((new List<ServerJobData>(), 0));
    }

    public Task<List<ReportItem>> GetReportList(string key)
    {
        return Task.FromResult(new List<ReportItem>());
    }

    /// <summary>
    /// Login returns the error key itself as its result string, never a success value.
    /// </summary>
    public Task<string> Login(string username, string password)
    {
        return Task.FromResult("ServerErrorUnknown");
    }

    public Task Cancel(string key)
    {
        return Task.CompletedTask;
    }

    public Task DeleteReport(string key, int id)
    {
        return Task.CompletedTask;
    }

    public Task<(bool, string)> DownloadArchive(string key, string savePath, CancellationToken token)
    {
        return Task.FromResult((false, "ServerErrorUnknown"));
    }

    public Task<(bool, string)> DownloadSorted(string key, string savePath, CancellationToken token)
    {
        return Task.FromResult((false, "ServerErrorUnknown"));
    }

    public Task<(bool, string)> DeleteData(int? id, CancellationToken cancellationToken)
    {
        return Task.FromResult((false, "ServerErrorUnknown"));
    }

    public Task<(bool, string)> DeleteHistory(string key, CancellationToken cancellationToken)
    {
        return Task.FromResult((false, "ServerErrorUnknown"));
    }

    public Task UpdateDongleInfo()
    {
        return Task.CompletedTask;
    }

    public Task<ServerNotice?> GetNotice()
    {
        return Task.FromResult<ServerNotice?>(null);
    }

    public Task<List<SeriesGroup>> GetSeriesGroupList(string key)
    {
        return Task.FromResult(new List<SeriesGroup>());
    }

    public Task<(bool, string)> SelectSeries(string key, List<string> series)
    {
        return Task.FromResult((false, "ServerErrorUnknown"));
    }

    public Task<(bool, string)> SelectReportModule(string fileName, SelectReportModuleJson json, CancellationToken token)
    {
        return Task.FromResult((false, "ServerErrorUnknown"));
    }

    public Task<(bool, string)> PushToPacs(string key, int id)
    {
        return Task.FromResult((false, "ServerErrorUnknown"));
    }

    public Task<DicomNodeInfo?> GetDicomNodeInfo()
    {
        return Task.FromResult<DicomNodeInfo?>(null);
    }
}
#pragma warning restore
