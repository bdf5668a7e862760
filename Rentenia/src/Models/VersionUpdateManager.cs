/*
 * Asks the update server for a newer release on the configured channel and installs it on request.
 * CheckForUpdate rebuilds the Velopack manager, keeps any release it finds in _updateInfo and sets
 * UpdateAvailable. UpdateApp needs that kept release: it downloads it, lets the app save its
 * settings and restarts into it. Results and failures reach the user as dialogs; for checks, only
 * when showResult is set.
 */
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Rentenia.Models.Data;
using Rentenia.Properties;
using Rentenia.Utility;
using Rentenia.Views.Utility;
using Velopack;

namespace Rentenia.Models;

/// <summary>
/// Checks for and installs updates through Velopack from ServiceConfigurations.UpdateServerAddress
/// on the channel Settings.UpdateChannel. A copy that was not installed by Velopack only logs.
/// </summary>
public class VersionUpdateManager : ObservableObject, IVersionUpdateManager
{
    private readonly ILogger _logger;
    private readonly IWarningSystem _warningSystem;
    private UpdateManager _updateManager;
    /// <summary>
    /// This stays null until a check finds a release, and a later check that finds none sets it
    /// back to null.
    /// </summary>
    private UpdateInfo? _updateInfo;
    private bool _updateAvailable;
    private bool _updating;

    public VersionUpdateManager(ILogger logger, IWarningSystem warningSystem)
    {
        _logger = logger;
        _warningSystem = warningSystem;
        _updateManager = ForChosenChannel();
    }

    /// <summary>Velopack fixes the channel when the manager is built.</summary>
    private static UpdateManager ForChosenChannel() =>
        new(ServiceConfigurations.UpdateServerAddress, new UpdateOptions { ExplicitChannel = Settings.Default.UpdateChannel });

    public bool UpdateAvailable
    {
        get => _updateAvailable;
        private set => SetProperty(ref _updateAvailable, value);
    }

    public bool Updating
    {
        get => _updating;
        private set => SetProperty(ref _updating, value);
    }

    /// <summary>
    /// Velopack reports no version for a copy it did not install, so the entry assembly's version
    /// is used instead.
    /// </summary>
    public string CurrentVersion =>
        _updateManager.CurrentVersion?.ToString() ?? Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? string.Empty;

    public async Task CheckForUpdate(bool showResult)
    {
        // Each check asks on the channel chosen now; UpdateApp then downloads with the manager of the last check.
        _updateManager = ForChosenChannel();
        if (!_updateManager.IsInstalled)
        {
            _logger.LogInformation("Not an installed copy, update check skipped");
            if (showResult)
            {
                _warningSystem.ShowDialog(WarningWindowKind.Info, false, "UpdateNotInstalled");
            }
            return;
        }

        try
        {
            _updateInfo = await _updateManager.CheckForUpdatesAsync();
            // CheckForUpdatesAsync returns null when the server has nothing newer than the running
            // version.
            UpdateAvailable = _updateInfo != null;
            if (showResult)
            {
                // The dialog shows the new version, or the current one when no update exists.
                _warningSystem.ShowDialog(WarningWindowKind.Info, false,
                    UpdateAvailable ? "UpdateAvailable" : "NoUpdateAvailable",
                    _updateInfo?.TargetFullRelease.Version.ToString() ?? CurrentVersion);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Update check failed");
            if (showResult)
            {
                _warningSystem.ShowDialog(WarningWindowKind.Error, false, "UpdateFailed");
            }
        }
    }

    public async Task UpdateApp()
    {
        // Without an earlier check that found a release, there is nothing to download.
        if (_updateInfo == null || !_updateManager.IsInstalled)
        {
            return;
        }

        Updating = true;
        try
        {
            await _updateManager.DownloadUpdatesAsync(_updateInfo);
            // This runs only after the download succeeds, so a failed download leaves the app
            // running. Both settings stores are then saved before the process is replaced.
            WeakReferenceMessenger.Default.Send(new ShutdownMessage());
            Settings.Default.Save();
            ViewSettings.Default.Save();
            // Velopack exits the process here to apply the update, so the lines after this call
            // run only if it fails.
            _updateManager.ApplyUpdatesAndRestart(_updateInfo);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Update failed");
            _warningSystem.ShowDialog(WarningWindowKind.Error, false, "UpdateFailed");
        }
        finally
        {
            // This is reached when the update fails, which clears the busy state so it can be
            // tried again.
            Updating = false;
        }
    }
}
