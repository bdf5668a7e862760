/*
 * Hosts the settings screen and binds a view model resolved from the shared service provider.
 * Update checks, installs and password changes go to the view model, the folder buttons open
 * folders in Explorer, and the server buttons write a preset host and port straight into the
 * application settings. Mouse presses, wheel turns and mouse movement anywhere in the window reset
 * the shared idle timer, so they count as user activity.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.ViewModels;
using Rentenia.Utility.DependencyInjection;
using Rentenia.Views.Utility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Rentenia.Views;

[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
public partial class SettingsWindow
{
    private readonly ILogger _logger;
    private readonly IIdleTimer _idleTimer;
    private readonly SettingsWindowViewModel _viewModel;

    public SettingsWindow()
    {
        InitializeComponent();
        _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger>(ServiceProviderFactory.ServiceProvider);
        _idleTimer = ActivatorUtilities.GetServiceOrCreateInstance<IIdleTimer>(ServiceProviderFactory.ServiceProvider);
        // GetServiceOrCreateInstance returns the registered view model when there is one, so this
        // window may share its state with other users of the provider; otherwise it creates a new
        // instance.
        _viewModel = ActivatorUtilities.GetServiceOrCreateInstance<SettingsWindowViewModel>(ServiceProviderFactory.ServiceProvider);
        InitializeComponent();
        DataContext = _viewModel;
    }

    private void TitleBarMouseLeftButtonDown(object sender, MouseEventArgs e)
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

    private async void CheckUpdateButtonClick(object sender, RoutedEventArgs e)
    {
        await _viewModel.CheckUpdate();
    }

    private async void InstallUpdateButtonClick(object sender, RoutedEventArgs e)
    {
        await _viewModel.InstallUpdate();
    }

    private void UserCloudServerButtonClick(object sender, RoutedEventArgs e)
    {
        // These handlers only assign the settings values; nothing here saves them or reconnects.
        Properties.Settings.Default.ServerAddress = "cloud-server.example";
        Properties.Settings.Default.ServerPort = 443;
    }

    private void UserTestServerButtonClick(object sender, RoutedEventArgs e)
    {
        // Same shape as the cloud preset, but it points at the test host, also on port 443.
        Properties.Settings.Default.ServerAddress = "test-server.example";
        Properties.Settings.Default.ServerPort = 443;
    }

    private void UserLocalhostButtonClick(object sender, RoutedEventArgs e)
    {
        // The local preset uses the loopback address with port 8080 instead of 443.
        Properties.Settings.Default.ServerAddress = "127.0.0.1";
        Properties.Settings.Default.ServerPort = 8080;
    }

    private void OpenLogDirectoryButtonClick(object sender, RoutedEventArgs b)
    {
        try
        {
            // Passing the folder path as the argument to explorer.exe opens that folder; if the
            // process fails to start, the error is only logged.
            Process.Start("explorer.exe", ServiceProviderFactory.LogFolder);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error opening {folder}", ServiceProviderFactory.LogFolder);
        }
    }

    private void OpenTempDirectoryButtonClick(object sender, RoutedEventArgs b)
    {
        try
        {
            Process.Start("explorer.exe", ServiceConfigurations.TempFolder);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error opening {folder}", ServiceConfigurations.TempFolder);
        }
    }

    private void LanguageSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.Source is not ComboBox ComboBox)
        {
            return;
        }
        // The handler returns while the combo box is not loaded, so a selection set during initial
        // binding does not reapply the font.
        if (!ComboBox.IsLoaded)
        {
            return;
        }
        // Only string values change the font; a null selection or a value of another type is
        // ignored.
        if (ComboBox.SelectedValue is not string language)
        {
            return;
        }
        ViewUtility.SetDefaultFont(language);
    }

    private async void EditPasswordButtonClick(object sender, RoutedEventArgs e)
    {
        // ConfigureAwait(true) resumes on the UI thread, which Close needs. The window closes only
        // when the view model reports success; otherwise the entered passwords stay in the boxes.
        if (await _viewModel.EditPassword(OldPasswordBox.Password, NewPasswordBox.Password, ConfirmPasswordBox.Password).ConfigureAwait(true))
        {
            Close();
        }
    }

    private void ClearAuthenticationKeyButtonClick(object sender, RoutedEventArgs e)
    {
        // This clears the stored key in memory only; the handler makes no save call.
        Properties.Settings.Default.AuthenticationKey = string.Empty;
    }

    private void SettingsWindowOnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Preview events tunnel from the window down before child controls see them, so any press
        // inside the window resets the timer even if a control then handles the event.
        _idleTimer.ResetTimer();
    }

    private void SettingsWindowOnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        _idleTimer.ResetTimer();
    }

    private void SettingsWindowOnPreviewMouseMove(object sender, MouseEventArgs e)
    {
        _idleTimer.ResetTimer();
    }
}
