using System.Net;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Properties;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;

namespace Rentenia.Tests;

/// <summary>
/// The session's logouts reaching ServerHandler, as ServiceProviderFactory builds it, against the
/// backend stand-in on loopback. ServerHandler.Login and IdleTimer load WPF, so the tests log in
/// through the client and send the LogoutMessage that IdleTimer and SettingsWindowViewModel send.
/// </summary>
[Collection("Server")]
public class SessionTests : IAsyncLifetime
{
    private readonly string _folder = Directory.CreateTempSubdirectory("rentenia-session").FullName;
    private WebApplication _backend = null!;

    public async Task InitializeAsync()
    {
        _backend = Backend.BackendApp.Build(["--urls", "http://127.0.0.1:0", "--data", Path.Combine(_folder, "data"),
            "--users", "tester:secret", "--Logging:LogLevel:Default", "Warning"]);
        await _backend.StartAsync();
        ServiceConfigurations.AppName = "astroke";
        ServiceProviderFactory.LogFolder = Path.Combine(_folder, "log");
        Settings.Default.ServerAddress = "127.0.0.1";
        Settings.Default.ServerPort = new Uri(_backend.Urls.First()).Port;
        ServiceProviderFactory.Init(_ => { });
        await Client().Login("tester", "secret");
    }

    public async Task DisposeAsync()
    {
        await _backend.DisposeAsync();
        Directory.Delete(_folder, true);
    }

    private static IServerHandler ServerHandler() => ServiceProviderFactory.ServiceProvider.GetRequiredService<IServerHandler>();

    private static IRenteniaHttpClient Client() =>
        ServiceProviderFactory.ServiceProvider.GetRequiredService<RenteniaHttpClientFactory>().Create();

    /// <summary>The token is gone: the stand-in refuses the next call.</summary>
    private static async Task AssertLoggedOut()
    {
        var e = await Assert.ThrowsAsync<HttpRequestException>(() => Client().CheckServerJobList(8, 0));
        Assert.Equal(HttpStatusCode.Unauthorized, e.StatusCode);
    }

    private sealed class CountingIdleTimer : IIdleTimer
    {
        public int Resets { get; private set; }

        public void ResetTimer() => Resets++;
    }

    [Fact]
    public async Task IdleLogoutClearsTheToken()
    {
        var serverHandler = ServerHandler();
        var idleTimer = new CountingIdleTimer();
        // A tick during an upload holds the idle timer; otherwise the idle time runs on.
        serverHandler.Processing = true;
        WeakReferenceMessenger.Default.Send(new IdleTimerTickMessage(idleTimer));
        serverHandler.Processing = false;
        WeakReferenceMessenger.Default.Send(new IdleTimerTickMessage(idleTimer));
        Assert.Equal(1, idleTimer.Resets);
        // What IdleTimer's tick sends at the limit (its DispatcherTimer can't run here).
        WeakReferenceMessenger.Default.Send(new LogoutMessage());
        await AssertLoggedOut();
    }

    [Fact]
    public async Task ChangedPasswordLogsOut()
    {
        var serverHandler = ServerHandler();
        // A wrong old password is refused and the session stays (the refusal's text needs the WPF
        // string table, so only the outcome is checked).
        Assert.False((await serverHandler.EditPassword("wrong", "changed")).Item1);
        await Client().CheckServerJobList(8, 0);
        Assert.Equal((true, "EditPasswordSuccess"), await serverHandler.EditPassword("secret", "changed"));
        // What SettingsWindowViewModel.EditPassword sends on success.
        WeakReferenceMessenger.Default.Send(new LogoutMessage());
        await AssertLoggedOut();
        await Client().Login("tester", "changed");
    }
}
