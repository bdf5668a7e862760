/*
 * Runs the client's job calls against the loopback server, each test with its own server and
 * result folder. Patients are uploaded as packages that return a job key, and that key then drives
 * listing, cancelling, deleting, downloading and choosing series. The Result helper polls for a
 * finished result the way the program does. Job status codes such as 5 and 6 are checked just as
 * the server returns them.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rentenia.Models;
using Rentenia.Models.Data;

namespace Rentenia.Tests;

/// <summary>
/// The client's jobs against the backend stand-in, the client built as ServiceProviderFactory
/// builds it.
/// </summary>
[Collection("Server")]
public class ServerTests : IAsyncLifetime
{
    private LoopbackServer _server = null!;
    private IRenteniaHttpClient _client = null!;
    private string _folder = null!;

    public async Task InitializeAsync()
    {
        _server = await LoopbackServer.Start(delay: "1");
        _client = LoopbackServer.Client();
        _folder = _server.Folder;
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    private string Package(string name, string id, string sex = "F", string age = "060Y", params string[] series) =>
        _server.Package(name, id, sex, age, series);

    /// <summary>
    /// ProcessData returns the new job's key, and every other per-job call takes it.
    /// </summary>
    private async Task<string> Upload(string package) => (await _client.ProcessData(package, CancellationToken.None)).Key;

    /// <summary>
    /// Asks for the first page of up to 8 rows, starting at offset 0.
    /// </summary>
    private async Task<List<ServerJobData>> List() => (await _client.CheckServerJobList(8, 0)).DataList;

    /// <summary>Polls as ServerHandler does, until the result is saved.</summary>
    private async Task<string> Result(string key)
    {
        var path = Path.Combine(_folder, "results", key + ".zip");
        for (var i = 0; ; i++)
        {
            try
            {
                await _client.CheckResult(key, path, CancellationToken.None);
                return path;
            }
            catch (ResultNotReadyException e) when (e.ServerResponseJson.Code == 0 && i < 50)
            {
                await Task.Delay(100);
            }
        }
    }

    [Fact]
    public async Task ListPagesNewestFirst()
    {
        foreach (var name in new[] { "A", "B", "C" })
            await Upload(Package(name, "ID" + name));
        var first = await _client.CheckServerJobList(2, 0);
        var second = await _client.CheckServerJobList(2, 2);
        // Count is the total number of jobs, 3, not the 2 rows on this page.
        Assert.Equal(3, first.Count);
        // The two pages of 2, at offsets 0 and 2, together list every job exactly once, newest
        // first.
        Assert.Equal(["C", "B", "A"], first.DataList.Concat(second.DataList).Select(r => r.PatientName));
    }

    [Fact]
    public async Task CanceledJobEndsWithAnError()
    {
        var key = await Upload(Package("Doe^Cancel", "C1"));
        Assert.Equal(0, (await _client.Cancel(key)).Code);
        // A cancelled job's result call never succeeds: it fails with a nonzero code, so Result
        // gives up without retrying.
        var e = await Assert.ThrowsAsync<ResultNotReadyException>(() => Result(key));
        Assert.NotEqual(0, e.ServerResponseJson.Code);
        Assert.Equal(5, Assert.Single(await List()).Status);
    }

    [Fact]
    public async Task DeleteHistoryThenPatient()
    {
        var first = await Upload(Package("Doe^Del", "D1"));
        // A second upload of the same name and id is added to the same patient row as one more
        // history entry, not as a new row.
        await Upload(Package("Doe^Del", "D1"));
        var row = Assert.Single(await List());
        Assert.Equal(2, row.HistoryList.Count);
        Assert.Equal(0, (await _client.DeleteHistory(first, CancellationToken.None)).Code);
        Assert.Single(Assert.Single(await List()).HistoryList);
        // DeleteHistory removes one entry by its job key, while DeleteData takes the row id and
        // removes the whole patient.
        Assert.Equal(0, (await _client.DeleteData(row.Id.ToString()!, CancellationToken.None)).Code);
        Assert.Empty(await List());
    }

    [Fact]
    public async Task DownloadsArchiveAndSorted()
    {
        var key = await Upload(Package("Doe^Rep", "R1"));
        await Result(key);
        var archive = Path.Combine(_folder, "archive.zip");
        await _client.DownloadArchive(key, archive, CancellationToken.None);
        using (var zip = ZipFile.OpenRead(archive))
            Assert.Equal(["study/additional_info.json", "study/data/1.dcm"], zip.Entries.Select(e => e.FullName).Order());
        var sorted = Path.Combine(_folder, "sorted.zip");
        await _client.DownloadSorted(key, sorted, CancellationToken.None);
        using (var zip = ZipFile.OpenRead(sorted))
            Assert.Equal("data/1.dcm", Assert.Single(zip.Entries).FullName);
    }

    [Fact]
    public async Task SelectedSeriesStartTheWaitingJob()
    {
        var key = await Upload(Package("Doe^Ser", "S1", series: ["1.2.1", "1.2.2"]));
        // With two series in the package, the job stops at status 6 until one of them is chosen.
        Assert.Equal(6, Assert.Single(await List()).Status);
        Assert.Equal(2, Assert.Single((await _client.GetSeriesGroupList(key)).SeriesGroupList).Series.Count);
        // A series id that is not in the package is refused, and only a listed one is accepted.
        Assert.NotEqual(0, (await _client.SelectSeries(key, ["9.9"])).Code);
        Assert.Equal(0, (await _client.SelectSeries(key, ["1.2.2"])).Code);
        Assert.Equal(0, (await _client.Start(key)).Code);
        await Result(key);
    }
}
