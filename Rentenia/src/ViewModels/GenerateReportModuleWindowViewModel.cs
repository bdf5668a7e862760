/*
 * Runs the report window: it loads the field data, renders a preview PDF, exports the final PDF,
 * and cleans up the preview file. LoadData fills the control view model and then renders
 * temp_preview.pdf in the result folder. PreviewReport and ExportReportData both pass the current
 * field values to the shared report document before GeneratePdf, so that order must be kept.
 * Errors are logged instead of being rethrown, and export failures also show a dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Models.Report;
using Rentenia.Models.Report.Documents;
using Rentenia.Properties;
using Rentenia.Utility.DependencyInjection;
using Rentenia.Views.Utility;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using RenteniaUtility = Rentenia.Utility.RenteniaUtility;

namespace Rentenia.ViewModels;

public class GenerateReportModuleWindowViewModel(
    ILogger logger,
    IWarningSystem warningSystem,
    IServerHandler serverHandler,
    IReportDocument reportDocument,
    IPatientInfoManager patientInfoManager,
    IDataBlockLoader dataBlockLoader)
    : ObservableObject
{
    private readonly ILogger _logger = logger;
    private readonly IWarningSystem _warningSystem = warningSystem;
    private readonly IReportDocument _reportDocument = reportDocument;
    public string PreviewPdfPath = string.Empty;

    public IServerHandler ServerHandler { get; } = serverHandler;

    public IDataBlockLoader DataBlockLoader { get; } = dataBlockLoader;

    public IPatientInfoManager PatientInfoManager { get; } = patientInfoManager;

    /// <summary>
    /// Resolved from the global service provider when this view model is constructed, rather than
    /// being passed in through the constructor.
    /// </summary>
    public GenerateReportModuleControlViewModel GenerateReportModuleControlViewModel { get; } =
        ActivatorUtilities.GetServiceOrCreateInstance<GenerateReportModuleControlViewModel>(
            ServiceProviderFactory.ServiceProvider);

    public static bool HideTitleBar { get; set; }

    private bool _showProgressBar = true;

    public bool ShowProgressBar
    {
        get => _showProgressBar;
        set => SetProperty(ref _showProgressBar, value);
    }

    public async Task LoadData(DataBlock dataBlock)
    {
        try
        {
            await GenerateReportModuleControlViewModel.LoadData(dataBlock);

            // The preview path is set only after the field data has loaded. PreviewReport called
            // before LoadData would render to an empty path.
            PreviewPdfPath = Path.Combine(dataBlock.ResultPath, "temp_preview.pdf");
            await PreviewReport();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Generate report error");
        }
    }

    public async Task PreviewReport()
    {
        try
        {
            // PDF rendering runs off the UI thread, and a failure is logged without telling the
            // user.
            await Task.Run(() =>
            {
                _reportDocument.SetReportContent(GenerateReportModuleControlViewModel.GetReportData());
                _reportDocument.GeneratePdf(PreviewPdfPath);
                _logger.LogInformation($"Preview report to {PreviewPdfPath}");
            });
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message);
        }
    }

    public async Task ExportReportData(string path, CancellationToken token)
    {
        try
        {
            await Task.Run(() =>
            {
                _logger.LogInformation($"Generate report to {path}");
                // If the target file is in use, the user is told and nothing is written. The
                // dialog is shown from the worker thread.
                if (ReportImageHelper.IsFileInUse(path))
                {
                    _warningSystem.ShowDialog(WarningWindowKind.Info, false, "FileCanNotAccess");
                    return;
                }

                _reportDocument.SetReportContent(GenerateReportModuleControlViewModel.GetReportData());
                _reportDocument.GeneratePdf(path);

                // Cancellation is checked only after the PDF is written. A file can therefore
                // exist even when the export was canceled. A token cancelled before the task
                // starts skips the whole body and is logged as a cancel below.
                if (token.IsCancellationRequested)
                {
                    _logger.LogInformation("Generate report canceled");
                    return;
                }

                _warningSystem.ShowDialog(WarningWindowKind.Info, false, "DataProcessComplete");

                // Opening the finished report in Explorer is optional, controlled by a user
                // setting.
                if (!Settings.Default.OpenReportOnFinish) return;
                try
                {
                    // A failure to launch Explorer is only logged. It does not turn a completed
                    // export into an ExportFailed message.
                    Process.Start("explorer.exe", path);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, $"Error opening {path}");
                }
            }, token);
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("Generate report canceled");
        }
        catch (Exception e)
        {
            // Any other failure, for example in GeneratePdf, is logged and reported to the user as
            // an export failure.
            _logger.LogError(e.Message);
            _warningSystem.ShowDialog(WarningWindowKind.Info, false, "ExportFailed");
        }
    }

    /// <summary>
    /// If the dialog returns null, that counts as confirming the close.
    /// </summary>
    public bool ConfirmClosing() =>
        _warningSystem.ShowDialog(WarningWindowKind.Confirmation, true, "ConfirmBackWithUnsavedChanges")
            ?? true;

    public void DeleteTempPdf()
    {
        try
        {
            if (File.Exists(PreviewPdfPath))
                File.Delete(PreviewPdfPath);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Delete temp pdf error");
        }
    }
}
