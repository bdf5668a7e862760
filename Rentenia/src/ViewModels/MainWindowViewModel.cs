using System.ComponentModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Properties;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Rentenia.Views.Utility;

namespace Rentenia.ViewModels;

/// <summary>
/// State of the main window: the session (login overlay while logged out), the job lists, the
/// uploads of the import button and of a data drive, and the loading layer.
/// </summary>
public class MainWindowViewModel : ObservableObject, IRecipient<LoadingStatusMessage>, IRecipient<LogoutMessage>,
    IRecipient<RemovableDriveDetectedMessage>, IRecipient<DataLoadedMessage>
{
    private readonly ILogger _logger;
    private readonly IWarningSystem _warningSystem;
    private readonly IRemovableDriveEventListener _removableDriveEventListener;
    private bool _isLoading;
    private bool _isLoggedIn;
    private bool _isResultDisplayed;
    private string _loadingText = string.Empty;
    // Uploads belong to the session: a logout cancels them.
    private CancellationTokenSource _sessionTokenSource = new();

    public MainWindowViewModel(IServerHandler serverHandler, IRemovableDriveEventListener removableDriveEventListener,
        IVersionUpdateManager versionUpdateManager, IWarningSystem warningSystem, ILogger logger, IPatientInfoManager patientInfoManager)
    {
        ServerHandler = serverHandler;
        PatientInfoManager = patientInfoManager;
        _removableDriveEventListener = removableDriveEventListener;
        _warningSystem = warningSystem;
        _logger = logger;
        SearchList.SetSearchResult();
        ServerHandler.PropertyChanged += ServerHandlerPropertyChanged;
        WeakReferenceMessenger.Default.RegisterAll(this);
        // Silent: the result only shows through UpdateAvailable in the settings window.
        _ = versionUpdateManager.CheckForUpdate(false);
    }

    public IServerHandler ServerHandler { get; }

    public IPatientInfoManager PatientInfoManager { get; }

    public DataBlockTableViewModel OwnList { get; } = ServiceProviderFactory.Create<DataBlockTableViewModel>();

    public DataBlockTableViewModel SearchList { get; } = ServiceProviderFactory.Create<DataBlockTableViewModel>();

    public SearchQueryInputControlViewModel SearchQuery { get; } = new();

    public bool IsLoggedIn
    {
        get => _isLoggedIn;
        private set => SetProperty(ref _isLoggedIn, value);
    }

    /// <summary>
    /// A result is shown for this session: the report buttons work on it.
    /// </summary>
    public bool IsResultDisplayed
    {
        get => _isResultDisplayed;
        private set => SetProperty(ref _isResultDisplayed, value);
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set => SetProperty(ref _isLoading, value);
    }

    public string LoadingText
    {
        get => _loadingText;
        private set => SetProperty(ref _loadingText, value);
    }

    public void Receive(LoadingStatusMessage message)
    {
        IsLoading = message.Value.IsLoading;
        LoadingText = RenteniaUtility.GetResourceByResourceKey(message.Value.Message);
    }

    public void Receive(DataLoadedMessage message)
    {
        IsResultDisplayed = true;
    }

    /// <summary>
    /// The server handler sets IsLoggedIn on a pool thread once the login succeeded.
    /// </summary>
    private void ServerHandlerPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IServerHandler.IsLoggedIn) && ServerHandler.IsLoggedIn)
        {
            Application.Current.Dispatcher.InvokeAsync(OnLoggedIn);
        }
    }

    private void OnLoggedIn()
    {
        if (IsLoggedIn) return;
        IsLoggedIn = true;
        _sessionTokenSource = new CancellationTokenSource();
        _ = OwnList.Refresh();
        _ = ShowNotice();
        _removableDriveEventListener.Start();
    }

    /// <summary>
    /// A notice the server marks to show appears once; its id is kept so the next login skips it.
    /// </summary>
    private async Task ShowNotice()
    {
        if (await ServerHandler.GetNotice() is not { ShowMessage: true } notice ||
            notice.Id == Settings.Default.LastReadNoticeId)
        {
            return;
        }

        Settings.Default.LastReadNoticeId = notice.Id;
        _warningSystem.ShowDialogString(WarningWindowKind.Info, false, notice.Content);
    }

    /// <summary>
    /// From the logout button, the idle timer, a password change or any 401; the last three
    /// arrive on pool threads.
    /// </summary>
    public void Receive(LogoutMessage message)
    {
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            _logger.LogInformation("Logged out");
            IsLoggedIn = false;
            IsResultDisplayed = false;
            _sessionTokenSource.Cancel();
            _removableDriveEventListener.Stop();
        });
    }

    public void Logout()
    {
        WeakReferenceMessenger.Default.Send(new LogoutMessage());
    }

    /// <summary>
    /// Uploads the folder, opens its result and refreshes the own list.
    /// </summary>
    public Task Import(string folder)
    {
        return OwnList.ProcessData(folder, _sessionTokenSource.Token);
    }

    /// <summary>
    /// The listener runs on a pool thread; the upload starts on the UI thread as the import
    /// button's does.
    /// </summary>
    public void Receive(RemovableDriveDetectedMessage message)
    {
        Application.Current.Dispatcher.InvokeAsync(() => Import(message.Value));
    }
}
