using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Rentenia.Properties;
using Rentenia.Utility;
using Rentenia.ViewModels;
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

    public MainWindow(MainWindowViewModel viewModel, IWarningSystem warningSystem, ILogger logger)
    {
        _logger = logger;
        _warningSystem = warningSystem;
        DataContext = viewModel;
        InitializeComponent();
    }

    public void AddMainControl(UserControl control)
    {
        MainContentHost.Content = control;
    }

    private void MainWindowLoaded(object sender, RoutedEventArgs e)
    {
        // The size is already the stored one; the title bar only needs to know it was maximized.
        TitleBar.WindowIsMaximized = ViewSettings.Default.MainWindowIsMaximized;
        _warningSystem.SetSnackbar(MainSnackbar);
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
