/*
 * Launches a set of server executables, relaunches any that exits unexpectedly, and tears them all
 * down when a shutdown message arrives. Start stores the locations and a Process array of the same
 * length, so _servers[i] belongs to _serverFileLocations[i]; the Exited handler relies on that
 * index pairing to relaunch the right file. On shutdown, restart events are switched off before
 * the processes are killed, then old temp folders are removed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Utility;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace Rentenia.Models;

public class ProcessManager : ObservableRecipient, IProcessManager, IRecipient<ShutdownMessage>
{
    private readonly ILogger _logger;
    /// <summary>
    /// Shared by all servers and never reset here, so after ten relaunches in total no further
    /// restarts happen for the manager's lifetime.
    /// </summary>
    private const int MaxRestartCount = 10;
    private int _restartCount;
    private ServerFileLocation[] _serverFileLocations = Array.Empty<ServerFileLocation>();
    private Process[] _servers = Array.Empty<Process>();

    public ProcessManager(ILogger logger)
    {
        _logger = logger;
        // Registers every IRecipient interface this class implements, which is how a
        // ShutdownMessage reaches Receive and triggers CleanUp.
        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    private Process StartProcess(ServerFileLocation fileLocation)
    {
        _logger.LogInformation("Starting service");

        var process = new Process
        {
            StartInfo =
            {
                FileName = fileLocation.FileName,
                WorkingDirectory = fileLocation.WorkingDirectory,
                UseShellExecute = true,
                CreateNoWindow = true,
            },
            EnableRaisingEvents = true,
        };
        // In developer mode the server console stays visible for debugging; otherwise it is
        // hidden.
        process.StartInfo.WindowStyle =
            Properties.Settings.Default.DeveloperMode ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden;
        // Exited only fires because EnableRaisingEvents was set above; each relaunched process
        // gets the same handler.
        process.Exited += ProcessOnExited;

        if (!process.Start())
        {
            throw new Exception("Failed to start process");
        }

        return process;
    }

    private void ProcessOnExited(object? sender, EventArgs e)
    {
        if (_restartCount >= MaxRestartCount)
        {
            _logger.LogCritical("ProcessManager MaxRestartCount reached");
            return;
        }

        _logger.LogCritical("Server process has exited! Attempting to restart it");

        for (var i = 0; i < _servers.Length; i++)
        {
            // Matches by reference, since sender is the Process instance whose Exited event fired.
            if (sender != _servers[i])
            {
                continue;
            }

            _restartCount++;
            // The dead process is disposed and replaced in the same slot, keeping its index
            // aligned with its file location.
            _servers[i].Dispose();
            _servers[i] = StartProcess(_serverFileLocations[i]);
            return;
        }

        _logger.LogCritical("Cannot determine which process has exited!");
    }

    private void CleanUp()
    {
        // Slots after a server that failed to start stay null.
        foreach (var server in _servers)
        {
            // Disabled first so the kills below do not raise Exited and start the servers again.
            if (server != null)
                server.EnableRaisingEvents = false;
        }

        KillExisting();

        foreach (var folder in Directory.GetDirectories(Path.GetTempPath()))
        {
            var directoryInfo = new DirectoryInfo(folder);
            if (!directoryInfo.Name.StartsWith("_MEI"))
            {
                continue;
            }
            // Example: a folder last written 30 hours ago is deleted; one written 5 hours ago is
            // kept.
            var age = DateTime.Now - directoryInfo.LastWriteTime;
            if (age < TimeSpan.FromDays(1))
            {
                continue;
            }

            try
            {
                _logger.LogInformation("{folder} is {age} old, deleting it", folder, age);
                // Deletion is recursive; a folder still in use throws, which is logged and the
                // loop moves on.
                Directory.Delete(folder, true);
            }
            catch (Exception ex)
            {
                _logger.LogInformation(ex, "Error Deleting {folder}", folder);
            }
        }
    }

    private void KillExisting()
    {
        foreach (var fileLocation in _serverFileLocations)
        {
            try
            {
                var processes = Process.GetProcessesByName(fileLocation.FileNameNoExtension);
                // Only processes whose executable path equals the configured full path qualify,
                // and only the most recently started of them is killed.
                var p = processes
                    .Where(process => process.MainModule?.FileName == fileLocation.FullPath)
                    .MaxBy(process => process.StartTime);
                p?.Kill();
                p?.WaitForExit();
                foreach (var process in processes)
                {
                    process.Dispose();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error killing process{process}", fileLocation.FileNameNoExtension);
            }
        }
    }

    public bool Start(ServerFileLocation[] serverFileLocations)
    {
        // Uses the locations from the previous Start call; on the first call the array is empty,
        // so nothing is killed here.
        KillExisting();

        _serverFileLocations = serverFileLocations;
        _servers = new Process[_serverFileLocations.Length];

        try
        {
            for (var i = 0; i < _serverFileLocations.Length; i++)
            {
                _servers[i] = StartProcess(_serverFileLocations[i]);
            }
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Cannot start server");
            return false;
        }

        return true;
    }

    public void Receive(ShutdownMessage message)
    {
        CleanUp();
    }
}
