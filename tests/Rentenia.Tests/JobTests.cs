/*
 * Runs the job-list flows end to end: for each test, InitializeAsync starts a fresh loopback
 * backend and logs a client in, the test drives services taken from the shared static provider,
 * and DisposeAsync drops messenger handlers and removes the backend and its folder. The provider,
 * settings and token are static, so the collection runs these tests one after another. A test that
 * points the port at another backend must point it back before it calls the client again.
 */
using System.IO.Compression;
using System.Net;
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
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
    /// <summary>
    /// Set in InitializeAsync, which xUnit runs before each test on the new instance.
    /// </summary>
    private LoopbackServer _server = null!;

    public async Task InitializeAsync() => _server = await LoopbackServer.Start();

    public async Task DisposeAsync()
    {
        // Handlers are registered with this test as recipient on the static Default messenger, so
        // without this they would keep receiving messages sent by later tests.
        WeakReferenceMessenger.Default.UnregisterAll(this);
        await _server.DisposeAsync();
    }

    private static T Get<T>() where T : notnull => LoopbackServer.Get<T>();

    private static IRenteniaHttpClient Client() => LoopbackServer.Client();

    /// <summary>A study folder as the import button would pick it.</summary>
    private string Study(string name, string id)
    {
        // A new Guid folder per call keeps extracted studies apart, and it is deleted with the
        // server folder.
        var folder = Path.Combine(_server.Folder, Guid.NewGuid().ToString());
        ZipFile.ExtractToDirectory(_server.Package(name, id), folder);
        return folder;
    }

    /// <summary>
    /// Sends the package straight through the client, so the job exists on the backend without
    /// going through the server handler.
    /// </summary>
    private Task Upload(string name, string id, string age = "060Y") =>
        Client().ProcessData(_server.Package(name, id, age: age), CancellationToken.None);

    [Fact]
    public async Task ProcessedFolderLandsInItsResultFolder()
    {
        var dataBlock = new DataBlock(Study("Doe^Jane", "P1"));
        Assert.Equal((true, ""), await Get<IServerHandler>().ProcessData(dataBlock, CancellationToken.None));
        // The result folder is TempFolder plus the block's key.
        Assert.Equal(Path.Combine(ServiceConfigurations.TempFolder, dataBlock.Key), dataBlock.ResultPath);
        Assert.True(File.Exists(Path.Combine(dataBlock.ResultPath, "data", "1.dcm")));
    }

    [Fact]
    public async Task CanceledLocalRunEndsItsTool()
    {
        // The local tool as SiemensLocalServerHandler finds it: it marks its start, then its end two seconds on.
        var toolFolder = Path.Combine(Path.GetDirectoryName(typeof(DataBlock).Assembly.Location)!, "ixmezo_command_line");
        var (started, ended) = (Path.Combine(_server.Folder, "started"), Path.Combine(_server.Folder, "ended"));
        Directory.CreateDirectory(toolFolder);
        var tool = Path.Combine(toolFolder, "command_line.exe");
        // A shell script under an .exe name, so this test needs a Unix host, as SetUnixFileMode
        // also does.
        File.WriteAllText(tool, $"#!/bin/sh\ntouch '{started}'\nsleep 2\ntouch '{ended}'\n");
        File.SetUnixFileMode(tool, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        try
        {
            var dataBlock = new DataBlock(_server.Folder)
                { ArgsDict = new() { ["input_dir"] = _server.Folder, ["post_label_delay"] = "1.8", ["label_duration"] = "1.5" } };
            using var cancel = new CancellationTokenSource();
            var run = new SiemensLocalServerHandler(NullLogger.Instance).ProcessData(dataBlock, cancel.Token);
            // Waits up to 50 × 100 ms = 5 s for the tool to mark its start before cancelling.
            for (var i = 0; i < 50 && !File.Exists(started); i++)
                await Task.Delay(100);
            cancel.Cancel();
            Assert.Equal((false, "ServerErrorUnknown"), await run);
            // Three seconds is longer than the script's two-second sleep, so "ended" exists only
            // if the tool outlived the cancel.
            await Task.Delay(3000);
            Assert.False(File.Exists(ended));
        }
        finally
        {
            // The tool folder sits beside the assembly, not under the server folder, so disposing
            // the server would not remove it.
            Directory.Delete(toolFolder, true);
        }
    }

    [Fact]
    public void CanceledRunningJobShowsItsDeleteButton()
    {
        var job = new ServerJobData { HistoryList = [new DataHistory { Key = "k", Status = 2 }] };
        var changed = new List<string?>();
        // Records raised property names to check that the binding would hear of the button's
        // change.
        job.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        job.SetJobCanceled();
        Assert.True(job.DeleteButtonVisible);
        Assert.Contains(nameof(ServerJobData.DeleteButtonVisible), changed);
    }

    [Fact]
    public async Task OpenedJobFillsSharedDataAndPatient()
    {
        await Upload("Doe^Open", "P2");
        // The fresh backend holds only this upload, so the list has exactly one row.
        var row = Assert.Single((await Client().CheckServerJobList(8, 0)).DataList);
        var messages = new List<string>();
        WeakReferenceMessenger.Default.Register<LoadingStatusMessage>(this, (_, m) => messages.Add(m.Value.IsLoading ? "loading" : "done"));
        WeakReferenceMessenger.Default.Register<DataLoadedMessage>(this, (_, _) => messages.Add("loaded"));
        var loader = Get<IDataBlockLoader>();
        await loader.LoadServerData(row);
        // The loading flag goes up before the data message and down after it.
        Assert.Equal(["loading", "loaded", "done"], messages);
        Assert.Equal(row.Key, loader.CurrentDisplayingDataBlock!.Key);
        Assert.Equal("P2", loader.GetSharedData<AdditionalInfoJson>("additionalInfo").ScanInfo.PatientId);
        var patient = Get<IPatientInfoManager>();
        // Name and study date come from the package's ScanInfo, where "20240301" becomes 1 March
        // 2024.
        Assert.Equal(("Doe^Open", new DateTime(2024, 3, 1)), (patient.PatientName, patient.StudyDate));
    }

    [Fact]
    public async Task SearchAsksWithTheTypedConditions()
    {
        await Upload("Smith^Ann", "S1", "030Y");
        await Upload("Smith^Bob", "S2", "070Y");
        SearchQueryCondition? sent = null;
        // Captures the conditions the view model sends, and Found replays them against the
        // backend.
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
        // After Clear both rows come back, with Bob, the later upload, first.
        Assert.Equal(["Smith^Bob", "Smith^Ann"], await Found());
    }

    /// <summary>
    /// Records the paging offset on each refresh and answers with the given result, so false stands
    /// for a refused refresh.
    /// </summary>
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
        // 17 items end on page 3 at offset 16, which fits 8 items a page: (3 − 1) × 8 = 16.
        Assert.Equal(16, Assert.Single(recipient.Offsets));
        Assert.Equal(3, paging.CurrentPage);
        var refused = new PagingControlViewModel();
        refused.SetRecipient(new Recipient(refused, false));
        refused.SetItemNumber(17);
        await refused.Next();
        // A refused refresh leaves the page where it was.
        Assert.Equal(1, refused.CurrentPage);
    }

    [Fact]
    public async Task UnauthorizedAnswerLogsOut()
    {
        // A restarted server knows no token that was given out before.
        await using var restarted = await _server.StartBackend();
        // The client reads the port each time one is created, so this sends the next calls to the
        // restarted backend.
        LoopbackServer.PointAt(restarted);
        var serverHandler = Get<IServerHandler>();
        var result = await serverHandler.DownloadData(new DataBlock("") { Key = "gone" });
        // Points back at the original backend so that the client call below reaches it.
        LoopbackServer.PointAt(_server.Backend);
        Assert.Equal((false, "ServerUnauthorizedError"), result);
        // Logging out also discarded the token, which is why the original server answers 401
        // below.
        Assert.False(serverHandler.IsLoggedIn);
        // The token is gone too, so the server that gave it out refuses now.
        var e = await Assert.ThrowsAsync<HttpRequestException>(() => Client().CheckServerJobList(8, 0));
        Assert.Equal(HttpStatusCode.Unauthorized, e.StatusCode);
    }
}
