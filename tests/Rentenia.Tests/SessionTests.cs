using System.Net;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Properties;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels;

namespace Rentenia.Tests;

/// <summary>
/// The session's logouts reaching ServerHandler, as ServiceProviderFactory builds it, against the
/// backend stand-in on loopback. ServerHandler.Login and IdleTimer load WPF, so the tests log in
/// through the client and send the LogoutMessage that IdleTimer and SettingsWindowViewModel send.
/// </summary>
[Collection("Server")]
public class SessionTests : IAsyncLifetime
{
    private LoopbackServer _server = null!;

    public async Task InitializeAsync() => _server = await LoopbackServer.Start();

    public async Task DisposeAsync() => await _server.DisposeAsync();

    private static IServerHandler ServerHandler() => LoopbackServer.Get<IServerHandler>();

    private static IRenteniaHttpClient Client() => LoopbackServer.Client();

    private sealed class CountingIdleTimer : IIdleTimer
    {
        public int Resets { get; private set; }

        public void ResetTimer() => Resets++;
    }

    [Fact]
    public void IdleTickWaitsWhileAnUploadRuns()
    {
        var serverHandler = ServerHandler();
        var idleTimer = new CountingIdleTimer();
        serverHandler.Processing = true;
        WeakReferenceMessenger.Default.Send(new IdleTimerTickMessage(idleTimer));
        serverHandler.Processing = false;
        WeakReferenceMessenger.Default.Send(new IdleTimerTickMessage(idleTimer));
        Assert.Equal(1, idleTimer.Resets);
    }

    [Fact]
    public async Task ReportWindowLetsTheSessionIdleAfterAReportCallWithNoDataBlockShown()
    {
        var window = ActivatorUtilities.CreateInstance<CheckReportWindowViewModel>(ServiceProviderFactory.ServiceProvider);
        var idleTimer = new CountingIdleTimer();
        foreach (var call in new Func<Task>[] { () => window.DeleteReport(1), () => window.DownloadReport(1, "report.pdf"), () => window.PushReport(1) })
        {
            await call();
            WeakReferenceMessenger.Default.Send(new IdleTimerTickMessage(idleTimer));
        }
        window.Dispose();
        Assert.Equal(0, idleTimer.Resets);
    }

    [Fact]
    public async Task LogoutAfterAPasswordChangeEndsTheSessionAndAWrongOldPasswordIsRefused()
    {
        var serverHandler = ServerHandler();
        // A wrong old password is refused and the session stays (the refusal's text needs the WPF
        // string table, so only the outcome is checked).
        Assert.False((await serverHandler.EditPassword("wrong", "changed")).Item1);
        await Client().CheckServerJobList(8, 0);
        Assert.Equal((true, "EditPasswordSuccess"), await serverHandler.EditPassword("secret", "changed"));
        // What SettingsWindowViewModel.EditPassword sends on success, as IdleTimer's tick does at its limit.
        WeakReferenceMessenger.Default.Send(new LogoutMessage());
        // The token is gone: the stand-in refuses the next call.
        var e = await Assert.ThrowsAsync<HttpRequestException>(() => Client().CheckServerJobList(8, 0));
        Assert.Equal(HttpStatusCode.Unauthorized, e.StatusCode);
        await Client().Login("tester", "changed");
    }
}
