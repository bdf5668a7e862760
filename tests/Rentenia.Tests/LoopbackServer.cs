using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Rentenia.Models.Data;
using Rentenia.Properties;
using Rentenia.Utility.DependencyInjection;

namespace Rentenia.Tests;

/// <summary>
/// The backend stand-in on a free loopback port, the services as ServiceProviderFactory builds them
/// pointed at it, and the user "tester" logged in through the client. The token and the service
/// provider are static, so the tests that use it share the collection "Server".
/// </summary>
internal sealed class LoopbackServer : IAsyncDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("rentenia").FullName;

    public WebApplication Backend { get; private set; } = null!;

    public static async Task<LoopbackServer> Start(string delay = "0")
    {
        var server = new LoopbackServer();
        server.Backend = await server.StartBackend(delay);
        ServiceConfigurations.AppName = "astroke";
        ServiceConfigurations.TempFolder = Path.Combine(server.Folder, "temp") + Path.DirectorySeparatorChar;
        ServiceProviderFactory.LogFolder = Path.Combine(server.Folder, "log");
        Settings.Default.ServerAddress = "127.0.0.1";
        PointAt(server.Backend);
        ServiceProviderFactory.Init(_ => { });
        await Client().Login("tester", "secret");
        return server;
    }

    /// <summary>Another backend with its own data and tokens.</summary>
    public async Task<WebApplication> StartBackend(string delay = "0")
    {
        var backend = global::Backend.BackendApp.Build(["--urls", "http://127.0.0.1:0", "--data", Path.Combine(Folder, Guid.NewGuid().ToString()),
            "--users", "tester:secret", "--delay", delay, "--Logging:LogLevel:Default", "Warning"]);
        await backend.StartAsync();
        return backend;
    }

    /// <summary>The client reads the settings each time one is made.</summary>
    public static void PointAt(WebApplication backend) => Settings.Default.ServerPort = new Uri(backend.Urls.First()).Port;

    public static T Get<T>() where T : notnull => ServiceProviderFactory.ServiceProvider.GetRequiredService<T>();

    public static IRenteniaHttpClient Client() => Get<RenteniaHttpClientFactory>().Create();

    /// <summary>
    /// A study package: additional_info.json naming the patient, a data file, and for each series
    /// uid a folder, listed in series.json.
    /// </summary>
    public string Package(string name, string id, string sex = "F", string age = "060Y", params string[] series)
    {
        var path = Path.Combine(Folder, Guid.NewGuid() + ".zip");
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Write(string entry, string text) { using var s = new StreamWriter(zip.CreateEntry(entry).Open()); s.Write(text); }
        Write("additional_info.json", JsonSerializer.Serialize(new { ScanInfo = new ScanInfo(name, id, sex, age, "20240301") }));
        Write("data/1.dcm", "scan");
        foreach (var uid in series)
            Write(uid + "/1.dcm", uid);
        if (series.Length > 0)
            Write("series.json", JsonSerializer.Serialize(new[] { new SeriesGroup { Name = "MR", Series = series.Select(u => new Series { Uid = u, SeriesDescription = u }).ToList() } }));
        return path;
    }

    public async ValueTask DisposeAsync()
    {
        await Backend.DisposeAsync();
        Directory.Delete(Folder, true);
    }
}
