/*
 * Checks that ProcessManager keeps its servers running and ends them on shutdown. The server is a
 * small C program, compiled when the test runs, that only pauses until it is killed. Each test
 * finds its server by a random process name and sends ShutdownMessage through the default
 * WeakReferenceMessenger. GC.KeepAlive keeps the weakly held manager reachable until after that
 * send, so it still receives the message.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging.Abstractions;
using Rentenia.Models;
using Rentenia.Utility;
using System.Diagnostics;

namespace Rentenia.Tests;

public class ProcessManagerTests
{
    private static Process[] Running(string name) => Process.GetProcessesByName(name);

    /// <summary>A server that waits until it is killed, in a folder of its own.</summary>
    private static (string Folder, string Name, string Exe) WaitingServer()
    {
        var folder = Directory.CreateTempSubdirectory("rentenia-pm").FullName;
        // Six hex digits of a fresh GUID make the name unique, so GetProcessesByName matches only
        // this test's servers.
        var name = "rtpm" + Guid.NewGuid().ToString("N")[..6];
        var exe = Path.Combine(folder, name);
        var source = Path.Combine(folder, "wait.c");
        File.WriteAllText(source, "#include <unistd.h>\nint main(void) { for (;;) pause(); }\n");
        // This needs a C compiler named cc on the path, and the wait makes sure the executable
        // exists before Start runs.
        Process.Start("cc", ["-o", exe, source]).WaitForExit();
        return (folder, name, exe);
    }

    [Fact]
    public async Task StartsRestartsAndEndsOnShutdown()
    {
        var (folder, name, exe) = WaitingServer();

        var manager = new ProcessManager(NullLogger.Instance);
        Assert.True(manager.Start([new ServerFileLocation(exe, folder)]));
        var first = Assert.Single(Running(name));

        first.Kill();
        Process? second = null;
        // Polls for up to 50 × 100 ms for a live process with a new id, which can only be the
        // manager's restart of the killed server.
        for (var i = 0; i < 50 && second == null; i++)
        {
            await Task.Delay(100);
            second = Running(name).FirstOrDefault(p => p.Id != first.Id && !p.HasExited);
        }
        Assert.NotNull(second);

        WeakReferenceMessenger.Default.Send(new ShutdownMessage());
        second.WaitForExit(5000);
        Assert.True(second.HasExited);
        // This pause gives time for a restart to appear, so the next assertion proves that
        // shutdown also stopped restarting.
        await Task.Delay(300);
        Assert.DoesNotContain(Running(name), p => !p.HasExited);
        GC.KeepAlive(manager);
    }

    [Fact]
    public void ShutdownAfterAFailedStartEndsTheStartedServer()
    {
        var (folder, name, exe) = WaitingServer();
        var manager = new ProcessManager(NullLogger.Instance);
        // The second server's working folder is missing, so it fails to start.
        Assert.False(manager.Start([new ServerFileLocation(exe, folder), new ServerFileLocation(exe, Path.Combine(folder, "missing"))]));
        var started = Assert.Single(Running(name));

        WeakReferenceMessenger.Default.Send(new ShutdownMessage());
        Assert.True(started.WaitForExit(5000));
        GC.KeepAlive(manager);
    }
}
