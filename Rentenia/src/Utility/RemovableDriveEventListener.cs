/*
 * Polls the local drives every three seconds on a background task, looking for removable drives
 * whose volume label matches a fixed name. A pass only runs while the server handler exists, is
 * logged in and is not processing. Each pass compares the matching drives with the set remembered
 * from the previous pass. When a matching drive is new, it sends a RemovableDriveDetectedMessage
 * through WeakReferenceMessenger.Default. Start and Stop switch the loop on and off with a
 * cancellation token, and Dispose calls Stop.
 */
using System.IO;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models.Data;
using Microsoft.Extensions.Logging;

namespace Rentenia.Utility;

public class RemovableDriveEventListener : IRemovableDriveEventListener, IDisposable
{
    private readonly ILogger _logger;
    private readonly IServerHandler _serverHandler;

    private bool _started;
    private readonly string _targetDeviceName;
    private Task _currentTask;
    private readonly TimeSpan _checkTimeSpan;
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Holds the drive names that matched on the last pass that was recorded. A drive that is
    /// unplugged drops out of this set, so plugging it in again reports it once more.
    /// </summary>
    private List<string> _currentDrives;

    public RemovableDriveEventListener(ILogger logger, IServerHandler serverHandler)
    {
        _logger = logger;
        _serverHandler = serverHandler;
        _targetDeviceName = "ASL_DATA";
        _checkTimeSpan = TimeSpan.FromSeconds(3);
        _currentDrives = new List<string>();
    }

    /// <summary>
    /// The _started flag keeps a second call from starting a second polling loop. Each Start after
    /// a Stop creates a fresh CancellationTokenSource, because a cancelled one cannot be reused.
    /// </summary>
    public void Start()
    {
        if (_started)
        {
            return;
        }

        _logger.LogInformation("start check removable drive");

        _cancellationTokenSource = new CancellationTokenSource();
        _currentTask = Task.Run(() => { MonitorRemovableDrivesAsync(_cancellationTokenSource.Token); });
        _started = true;
    }

    public void Stop()
    {
        if (!_started)
        {
            return;
        }

        _logger.LogInformation("stop check removable drive");
        _cancellationTokenSource?.Cancel();
        _started = false;
    }

    /// <summary>
    /// Keeps looping until the token is cancelled. Any exception from a pass is logged and the loop
    /// carries on, so a single failing drive query does not end monitoring.
    /// </summary>
    private async Task MonitorRemovableDrivesAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                if (_serverHandler is not null && !_serverHandler.Processing && _serverHandler.IsLoggedIn)
                {
                    await CheckDrivesAsync(cancellationToken);
                }

                // The delay runs even when the check was skipped, so each pass is about three
                // seconds apart. It also takes the token, so Stop interrupts the wait.
                await Task.Delay(_checkTimeSpan, cancellationToken);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "check removable drive error");
            }
        }
    }

    /// <summary>
    /// Returns a completed task and does its work synchronously. Example: the first pass finds E:\
    /// and sends a message for it. The next pass finds E:\ again and sends nothing. After removal a
    /// pass records an empty set, and a later reinsertion sends E:\ again.
    /// </summary>
    private Task CheckDrivesAsync(CancellationToken cancellationToken)
    {
        var removableDrives = DriveInfo.GetDrives();
        var drivesFound = new List<string>();
        var newDrives = new List<string>();

        foreach (var drive in removableDrives)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            if (IsTargetRemovableDrive(drive))
            {
                drivesFound.Add(drive.Name);

                if (!_currentDrives.Contains(drive.Name))
                {
                    _logger.LogInformation("found: {DriveName} ({VolumeLabel})", drive.Name, drive.VolumeLabel);
                    newDrives.Add(drive.Name);
                }
            }
        }

        // New drives found once processing has started stay unrecorded, so a later pass reports
        // them.
        if (newDrives.Count > 0 && _serverHandler.Processing)
        {
            return Task.CompletedTask;
        }

        // Replaces the previous set with this pass's matches, which both adds new drives and
        // forgets removed ones.
        _currentDrives = drivesFound;

        if (newDrives.Count > 0)
        {
            _logger.LogInformation("send removable drive detected message");

            // Only the first new drive is sent. Any other new drives found in the same pass are
            // already recorded above, so later passes do not send them either.
            WeakReferenceMessenger.Default.Send(new RemovableDriveDetectedMessage(newDrives[0]));
        }

        return Task.CompletedTask;
    }

    private bool IsTargetRemovableDrive(DriveInfo drive)
    {
        try
        {
            // IsReady is checked before VolumeLabel because reading the label of a drive that is
            // not ready throws. The label comparison ignores case.
            return drive != null &&
                   drive.IsReady &&
                   drive.DriveType == DriveType.Removable &&
                   drive.VolumeLabel.Equals(_targetDeviceName, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception e)
        {
            // A drive whose query throws is logged and treated as not matching, so the rest of the
            // pass goes on.
            _logger.LogError(e, "check {DriveName} error", drive.Name);
            return false;
        }
    }

    public void Dispose()
    {
        Stop();
        _currentTask?.Dispose();
        _cancellationTokenSource?.Dispose();
    }
}
