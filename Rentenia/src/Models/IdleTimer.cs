/*
 * Logs the user out after a configured number of idle minutes. A dispatcher timer ticks every five
 * seconds and broadcasts a tick message. It then compares the time since the last ResetTimer with
 * the limit. In the last minute it shows a countdown snackbar; when time runs out it shows a
 * timeout snackbar and sends a LogoutMessage. Callers report user activity through ResetTimer.
 */
using System;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models.Data;
using Rentenia.Properties;
using Rentenia.Utility;
using Rentenia.Views.Utility;
using Microsoft.Extensions.Logging;

namespace Rentenia.Models;

public class IdleTimerTickMessage(IIdleTimer idleTimer)
{
    public readonly IIdleTimer IdleTimer = idleTimer;
}

public class IdleTimer : IIdleTimer
{
    private static readonly TimeSpan TickInterval = new(0, 0, 5);
    private static readonly TimeSpan SnackBarWarningTime = new(0, 1, 0);

    private readonly ILogger _logger;
    private readonly IServerHandler _serverHandler;
    private readonly IWarningSystem _warningSystem;

    private DateTime _lastActiveTime = DateTime.Now;
    /// <summary>
    /// Read once at construction, so later changes to the setting do not affect this instance.
    /// </summary>
    private readonly TimeSpan _lockAfter = TimeSpan.FromMinutes(Settings.Default.LogoutAfter);

    public IdleTimer(ILogger logger, IServerHandler serverHandler, IWarningSystem warningSystem)
    {
        _logger = logger;
        _serverHandler = serverHandler;
        _warningSystem = warningSystem;

        // With a limit of zero or less no timer starts, so Tick never runs and no idle logout
        // happens.
        if (Settings.Default.LogoutAfter <= 0)
            return;

        DispatcherTimer timer = new();
        timer.Tick += Tick;
        timer.Interval = TickInterval;
        timer.Start();
    }

    private void Tick(object? sender, EventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new IdleTimerTickMessage(this));

        if (!_serverHandler.IsLoggedIn)
        {
            // Keeps the clock pinned while logged out, so idle time counts from login rather than
            // from startup.
            ResetTimer();
            return;
        }

        TimeSpan idleTime = DateTime.Now - _lastActiveTime;
        TimeSpan remainingIdleTime = _lockAfter - idleTime;

        if (remainingIdleTime <= TimeSpan.Zero)
        {
            // Idle time is up, log out
            _logger.LogInformation("Idle time up");
            _warningSystem.AddSnackbarMessage("IdleTimeout");
            ResetTimer();
            WeakReferenceMessenger.Default.Send(new LogoutMessage());
            return;
        }

        if (remainingIdleTime <= SnackBarWarningTime)
        {
            // Rounds up so the countdown never shows 0 while time remains: 12.3 s left shows 13.
            int seconds = (int)Math.Ceiling(remainingIdleTime.TotalSeconds);
            // Each warning lasts 5 − 0.7 = 4.3 s, so it ends before the next tick posts a fresh
            // count.
            _warningSystem.AddSnackbarMessage(TickInterval - TimeSpan.FromSeconds(0.7), "IdleTimeoutWarning", seconds);
        }
    }

    public void ResetTimer()
    {
        _lastActiveTime = DateTime.Now;
    }
}
