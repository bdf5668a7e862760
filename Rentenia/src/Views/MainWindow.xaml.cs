using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Rentenia.Models;
using Rentenia.Properties;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels;
using Rentenia.ViewModels.Modules;
using Rentenia.Views.Modules;
using Rentenia.Views.Utility;

namespace Rentenia.Views;

/// <summary>
/// The main window of both programs: title bar, tool bar, the program's main control, and the
/// job list, login, loading and snackbar layers over it.
/// </summary>
public partial class MainWindow
{
    private readonly ILogger _logger;
    private readonly IWarningSystem _warningSystem;
    private readonly IIdleTimer _idleTimer;
    private readonly IDataBlockLoader _dataBlockLoader;
    private readonly MainWindowViewModel _viewModel;

    /// <summary>
    /// Resolving the idle timer here starts it for the whole run.
    /// </summary>
    public MainWindow(MainWindowViewModel viewModel, IWarningSystem warningSystem, IIdleTimer idleTimer, ILogger logger,
        IDataBlockLoader dataBlockLoader, IServiceProviderIsService serviceProviderIsService)
    {
        _logger = logger;
        _warningSystem = warningSystem;
        _idleTimer = idleTimer;
        _dataBlockLoader = dataBlockLoader;
        _viewModel = viewModel;
        DataContext = viewModel;
        InitializeComponent();
        // The server report's sections come from the program's IRenteniaControlViewModel, which
        // IxmeZo doesn't register.
        if (!serviceProviderIsService.IsService(typeof(IRenteniaControlViewModel)))
        {
            ToolBarPanel.Children.Remove(SelectReportModuleButton);
        }
        // Registered with a handler: a window implementing IRecipient would make the messenger's
        // generated registration code load WPF for every recipient.
        WeakReferenceMessenger.Default.Register<MainWindow, WindowAdjustmentChangedMessage>(this, (window, message) => window.WindowAdjustmentChanged(message));
    }

    public void AddMainControl(UserControl control)
    {
        MainContentHost.Content = control;
    }

    /// <summary>
    /// IxmeZo's main control: the module-based ContentView, showing the placeholder image until
    /// data is loaded.
    /// </summary>
    public void InitControl(string placeholderImageUri)
    {
        var contentViewModel = ServiceProviderFactory.GetOrCreate<ContentViewModel>();
        contentViewModel.LoadImage(placeholderImageUri);
        AddMainControl(new ContentView { DataContext = contentViewModel });
    }

    private void MainWindowLoaded(object sender, RoutedEventArgs e)
    {
        // The size is already the stored one; the title bar only needs to know it was maximized.
        TitleBar.WindowIsMaximized = ViewSettings.Default.MainWindowIsMaximized;
        _warningSystem.SetSnackbar(MainSnackbar);
        LoginControl.UpdateCapsLockOnState();
    }

    private void MainWindowSizeChanged(object sender, SizeChangedEventArgs e)
    {
        TitleBar.TryManuallyExitMaximizedMode(this, e);
    }

    private void TitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            DragMove();
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error dragging window, sender = {sender},  event = {event}", sender, e);
        }
    }

    private async void ImportButtonClick(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog();
        if (dialog.ShowDialog(this) == true)
        {
            await _viewModel.Import(dialog.FolderName);
        }
    }

    private void GenerateReportButtonClick(object sender, RoutedEventArgs e)
    {
        if (_dataBlockLoader.CurrentDisplayingDataBlock is { } dataBlock)
        {
            new GenerateReportModuleDialog(dataBlock) { Owner = this }.ShowDialog();
        }
    }

    private void SelectReportModuleButtonClick(object sender, RoutedEventArgs e)
    {
        new SelectReportModuleDialog { Owner = this }.ShowDialog();
    }

    private void CheckReportButtonClick(object sender, RoutedEventArgs e)
    {
        new CheckReportDialog { Owner = this }.ShowDialog();
    }

    private void SettingsButtonClick(object sender, RoutedEventArgs e)
    {
        new SettingsWindow { Owner = this }.ShowDialog();
    }

    private void WindowAdjustmentButtonClick(object sender, RoutedEventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new WindowAdjustmentChangedMessage(true));
        new WindowAdjustment { Owner = this }.ShowDialog();
    }

    private void LogoutButtonClick(object sender, RoutedEventArgs e)
    {
        _viewModel.Logout();
    }

    /// <summary>
    /// Adjusting starts from the screen size plus the stored deltas, out of the maximized mode;
    /// the size bindings then follow each slider.
    /// </summary>
    private void WindowAdjustmentChanged(WindowAdjustmentChangedMessage message)
    {
        if (!message.Value) return;
        TitleBar.WindowIsMaximized = false;
        ViewSettings.Default.MainWindowIsMaximized = false;
        WindowAdjustment.RefreshWindowPosition();
    }

    /// <summary>
    /// Any input in the window resets the idle timer, as in the settings window.
    /// </summary>
    private void MainWindowOnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        _idleTimer.ResetTimer();
    }

    private void MainWindowOnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        _idleTimer.ResetTimer();
    }

    private void MainWindowOnPreviewMouseMove(object sender, MouseEventArgs e)
    {
        _idleTimer.ResetTimer();
    }

    private void MainWindowOnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        _idleTimer.ResetTimer();
        LoginControl.UpdateCapsLockOnState();
    }

    private void MainWindowOnPreviewKeyUp(object sender, KeyEventArgs e)
    {
        LoginControl.UpdateCapsLockOnState();
    }

    /// <summary>
    /// ShutdownMessage ends the bundled backends (ProcessManager); the settings are saved here
    /// because nothing else saves them.
    /// </summary>
    private void MainWindowClosing(object? sender, CancelEventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new ShutdownMessage());
        Settings.Default.Save();
        ViewSettings.Default.Save();
    }
}
