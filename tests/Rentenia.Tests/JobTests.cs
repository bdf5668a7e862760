using System.IO.Compression;
using System.Net;
using System.Text.Json;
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
/// The job list's jobs through the services as ServiceProviderFactory builds them, against the
/// backend stand-in on loopback. In the collection of ServerTests, as both use the static token.
/// </summary>
[Collection("Server")]
public class JobTests : IAsyncLifetime
{
    private readonly string _folder = Directory.CreateTempSubdirectory("rentenia-jobs").FullName;
    private WebApplication _backend = null!;

    public async Task InitializeAsync()
    {
        _backend = await StartBackend();
        ServiceConfigurations.AppName = "astroke";
        ServiceConfigurations.TempFolder = Path.Combine(_folder, "temp") + Path.DirectorySeparatorChar;
        ServiceProviderFactory.LogFolder = Path.Combine(_folder, "log");
        Settings.Default.ServerAddress = "127.0.0.1";
        Settings.Default.ServerPort = new Uri(_backend.Urls.First()).Port;
        ServiceProviderFactory.Init(_ => { });
        await Client().Login("tester", "secret");
    }

    public async Task DisposeAsync()
    {
        WeakReferenceMessenger.Default.UnregisterAll(this);
        await _backend.DisposeAsync();
        Directory.Delete(_folder, true);
    }

    private async Task<WebApplication> StartBackend()
    {
        var backend = Backend.BackendApp.Build(["--urls", "http://127.0.0.1:0", "--data", Path.Combine(_folder, Guid.NewGuid().ToString()),
            "--users", "tester:secret", "--delay", "0", "--Logging:LogLevel:Default", "Warning"]);
        await backend.StartAsync();
        return backend;
    }

    private static T Get<T>() where T : notnull => ServiceProviderFactory.ServiceProvider.GetRequiredService<T>();

    private static IRenteniaHttpClient Client() => Get<RenteniaHttpClientFactory>().Create();

    /// <summary>A study folder as the import button would pick it.</summary>
    private string Study(string name, string id, string age = "060Y")
    {
        var folder = Directory.CreateDirectory(Path.Combine(_folder, Guid.NewGuid().ToString())).FullName;
        File.WriteAllText(Path.Combine(folder, "additional_info.json"),
            JsonSerializer.Serialize(new { ScanInfo = new ScanInfo(name, id, "F", age, "20240301") }));
        Directory.CreateDirectory(Path.Combine(folder, "data"));
        File.WriteAllText(Path.Combine(folder, "data", "1.dcm"), "scan");
        return folder;
    }

    private async Task Upload(string name, string id, string age = "060Y")
    {
        var zip = Path.Combine(_folder, Guid.NewGuid() + ".zip");
        ZipFile.CreateFromDirectory(Study(name, id, age), zip);
        await Client().ProcessData(zip, CancellationToken.None);
    }

    [Fact]
    public async Task ProcessedFolderLandsInItsResultFolder()
    {
        var dataBlock = new DataBlock(Study("Doe^Jane", "P1"));
        Assert.Equal((true, ""), await Get<IServerHandler>().ProcessData(dataBlock, CancellationToken.None));
        Assert.Equal(Path.Combine(ServiceConfigurations.TempFolder, dataBlock.Key), dataBlock.ResultPath);
        Assert.True(File.Exists(Path.Combine(dataBlock.ResultPath, "data", "1.dcm")));
    }

    [Fact]
    public async Task OpenedJobFillsSharedDataAndPatient()
    {
        await Upload("Doe^Open", "P2");
        var row = Assert.Single((await Client().CheckServerJobList(8, 0)).DataList);
        var messages = new List<string>();
        WeakReferenceMessenger.Default.Register<LoadingStatusMessage>(this, (_, m) => messages.Add(m.Value.IsLoading ? "loading" : "done"));
        WeakReferenceMessenger.Default.Register<DataLoadedMessage>(this, (_, _) => messages.Add("loaded"));
        var loader = Get<IDataBlockLoader>();
        await loader.LoadServerData(row);
        Assert.Equal(["loading", "loaded", "done"], messages);
        Assert.Equal(row.Key, loader.CurrentDisplayingDataBlock!.Key);
        Assert.Equal("P2", loader.GetSharedData<AdditionalInfoJson>("additionalInfo").ScanInfo.PatientId);
        var patient = Get<IPatientInfoManager>();
        Assert.Equal(("Doe^Open", new DateTime(2024, 3, 1)), (patient.PatientName, patient.StudyDate));
    }

    [Fact]
    public async Task SearchAsksWithTheTypedConditions()
    {
        await Upload("Smith^Ann", "S1", "030Y");
        await Upload("Smith^Bob", "S2", "070Y");
        SearchQueryCondition? sent = null;
        WeakReferenceMessenger.Default.Register<SearchQueryMessage>(this, (_, m) => sent = m.Value);
        // What the search list then asks for, as DataBlockTableViewModel.SearchData builds it.
        async Task<IEnumerable<string>> Found() => (await Client().SearchData(new SearchQueryJson
            { Conditions = sent!.Value, Limit = PagingControlViewModel.ItemPerPage, Offset = 0 })).DataList.Select(row => row.PatientName);
        var search = new SearchQueryInputControlViewModel
        {
            PatientName = " smith ", AgeMin = "60", StudyDateStart = new DateTime(2024, 3, 1), ImportTimeEnd = DateTime.Today
        };
        search.Search();
        Assert.Equal(["Smith^Bob"], await Found());
        search.Clear();
        search.Search();
        Assert.Equal(["Smith^Bob", "Smith^Ann"], await Found());
    }

    private sealed class Recipient(PagingControlViewModel paging, bool result) : IPagingControlRecipient
    {
        public List<int> Offsets { get; } = [];

        public Task<bool> Refresh()
        {
            Offsets.Add(paging.Offset);
            return Task.FromResult(result);
        }
    }

    [Fact]
    public async Task PagingAsksTheOffsetOfThePage()
    {
        var paging = new PagingControlViewModel();
        var recipient = new Recipient(paging, true);
        paging.SetRecipient(recipient);
        paging.SetItemNumber(17);
        await paging.Last();
        Assert.Equal(16, Assert.Single(recipient.Offsets));
        Assert.Equal(3, paging.CurrentPage);
        var refused = new PagingControlViewModel();
        refused.SetRecipient(new Recipient(refused, false));
        refused.SetItemNumber(17);
        await refused.Next();
        Assert.Equal(1, refused.CurrentPage);
    }

    [Fact]
    public async Task UnauthorizedAnswerLogsOut()
    {
        // A restarted server knows no token that was given out before.
        await using var restarted = await StartBackend();
        Settings.Default.ServerPort = new Uri(restarted.Urls.First()).Port;
        var serverHandler = Get<IServerHandler>();
        var result = await serverHandler.DownloadData(new DataBlock("") { Key = "gone" });
        Settings.Default.ServerPort = new Uri(_backend.Urls.First()).Port;
        Assert.Equal((false, "ServerUnauthorizedError"), result);
        Assert.False(serverHandler.IsLoggedIn);
        // The token is gone too, so the server that gave it out refuses now.
        var e = await Assert.ThrowsAsync<HttpRequestException>(() => Client().CheckServerJobList(8, 0));
        Assert.Equal(HttpStatusCode.Unauthorized, e.StatusCode);
    }
}
