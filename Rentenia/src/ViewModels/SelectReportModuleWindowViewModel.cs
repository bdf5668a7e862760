using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Properties;
using Rentenia.Utility;
using Rentenia.Views.Utility;

namespace Rentenia.ViewModels;

/// <summary>
/// View model of the dialog that has the server make a report of the displayed job from the chosen
/// sections and saves it as a PDF.
/// </summary>
public class SelectReportModuleWindowViewModel : ObservableObject, IRecipient<LogoutMessage>
{
    private readonly ILogger _logger;
    private readonly IServerHandler _serverHandler;
    private readonly IDataBlockLoader _dataBlockLoader;
    private readonly IWarningSystem _warningSystem;
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    private string _reportName = DefaultReportName;
    private bool _brainRoi = true;
    private bool _reportModuleAal;
    private bool _showRoiLocation = true;
    private bool _override;

    public event EventHandler? OnRequestClose;

    public static string DefaultReportName => RenteniaUtility.GetResourceByResourceKey("DefaultReportName");

    public IPatientInfoManager PatientInfoManager { get; }

    /// <summary>
    /// The sections of the displayed result, each with its items to check.
    /// </summary>
    public List<ReportModuleExpanderViewModel> ModuleGroups { get; }

    public string ReportName
    {
        get => _reportName;
        set => SetProperty(ref _reportName, value);
    }

    public bool BrainRoi
    {
        get => _brainRoi;
        set => SetProperty(ref _brainRoi, value);
    }

    public bool ReportModuleAal
    {
        get => _reportModuleAal;
        set => SetProperty(ref _reportModuleAal, value);
    }

    public bool ShowRoiLocation
    {
        get => _showRoiLocation;
        set => SetProperty(ref _showRoiLocation, value);
    }

    /// <summary>
    /// Replace a report of the same title instead of having the server refuse the name.
    /// </summary>
    public bool Override
    {
        get => _override;
        set => SetProperty(ref _override, value);
    }

    public SelectReportModuleWindowViewModel(ILogger logger, IServerHandler serverHandler, IDataBlockLoader dataBlockLoader,
        IPatientInfoManager patientInfoManager, IWarningSystem warningSystem, IRenteniaControlViewModel controlViewModel)
    {
        _logger = logger;
        _serverHandler = serverHandler;
        _dataBlockLoader = dataBlockLoader;
        _warningSystem = warningSystem;
        PatientInfoManager = patientInfoManager;
        ModuleGroups = controlViewModel.GenerateReportModuleGroups();
        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    public bool CheckReportNameValid()
    {
        if (!string.IsNullOrWhiteSpace(ReportName))
        {
            return true;
        }

        _warningSystem.ShowDialog(WarningWindowKind.Warning, true, "ReportNameEmpty");
        return false;
    }

    /// <summary>
    /// Has the server make the report of the displayed job and downloads it to fileName.
    /// </summary>
    public async Task<bool> SelectReportModule(string fileName)
    {
        var key = _dataBlockLoader.CurrentDisplayingDataBlock?.Key;
        if (key is null)
        {
            return false;
        }

        var json = new SelectReportModuleJson
        {
            Key = key,
            Anonymous = PatientInfoManager.AnonymousMode,
            Override = Override,
            Title = ReportName,
            DisplayModules = new ReportModules
            {
                BrainRoi = BrainRoi,
                ReportModuleAal = ReportModuleAal,
                ShowRoiLocation = ShowRoiLocation,
                RegionalPerfusion = Checked("regional_perfusion", false),
                ParamColorImg = Checked("param_color_img", false),
                Cbf = Checked("cbf", true),
                RestrictedDiffusion = Checked("restricted_diffusion", true),
                Att = Checked("att", true),
                Acbv = Checked("acbv", true),
                AnteriorAspects = Checked("anterior_aspects", true),
                PosteriorAspects = Checked("posterior_aspects", true)
            }
        };

        _logger.LogInformation("Exporting report {title} to {path}", ReportName, fileName);
        var (success, messageKey) = await _serverHandler.SelectReportModule(fileName, json, _cancellationTokenSource.Token)
            .ConfigureAwait(false);
        _warningSystem.ShowDialog(success ? WarningWindowKind.Info : WarningWindowKind.Warning, false, messageKey);

        if (success && Settings.Default.OpenReportOnFinish)
        {
            try
            {
                Process.Start("explorer.exe", fileName);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error opening {path}", fileName);
            }
        }

        return success;
    }

    /// <summary>
    /// The checked items of the section with that key, none when the app has no such section.
    /// Atlas and colour image items go as their keys, ROI items as name and unfold list.
    /// </summary>
    private List<object> Checked(string sectionKey, bool roi)
    {
        return ModuleGroups.Where(group => group.Key == sectionKey)
            .SelectMany(group => group.Items.Items)
            .Where(item => item.IsChecked)
            .Select(item => roi ? new ReportModulesRoiData { Name = item.Key, Unfold = [] } : (object)item.Key)
            .ToList();
    }

    public void Receive(LogoutMessage message)
    {
        OnRequestClose?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        WeakReferenceMessenger.Default.UnregisterAll(this);
        _cancellationTokenSource.Cancel();
    }
}
