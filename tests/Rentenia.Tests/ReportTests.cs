using System.IO.Compression;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Models.Report;
using Rentenia.Models.Report.Documents;
using Rentenia.Properties;
using Rentenia.Utility.DependencyInjection;
using UglyToad.PdfPig;

namespace Rentenia.Tests;

/// <summary>
/// The report documents make PDFs from a result folder, and the server's reports go through
/// ServerHandler against the backend stand-in. In the collection of ServerTests, as both set the
/// static service provider and token. A table caption and an ASPECTS region name are looked up in
/// the WPF application resources, which Linux lacks, so the folders here hold no table file and no
/// ASPECTS file: that is as deep as the documents run here.
/// </summary>
[Collection("Server")]
public class ReportTests : IAsyncLifetime
{
    private readonly string _folder = Directory.CreateTempSubdirectory("rentenia-report").FullName;

    private static readonly AtlasModuleConfig Atlas = new()
    {
        MosaicFilePath = "atlas/mosaic.png", ValueJson = "atlas/{{table}}.json", PerfusionTables = ["AnImage_BrainLobes"],
        Unit = "ml/100g/min", Range = [0, 80]
    };

    public Task InitializeAsync()
    {
        ServiceProviderFactory.LogFolder = Path.Combine(_folder, "log");
        ServiceProviderFactory.Init(_ => { });
        Directory.CreateDirectory(Path.Combine(_folder, "atlas"));
        File.WriteAllBytes(Path.Combine(_folder, "atlas", "mosaic.png"), Placeholders.Image(480, 80));
        return Task.CompletedTask;
    }

    public Task DisposeAsync()
    {
        Directory.Delete(_folder, true);
        return Task.CompletedTask;
    }

    /// <summary>Every item the document reads, "-" where no value is given.</summary>
    private ReportContent Content(IReportDocument document, Dictionary<string, string> values) => new()
    {
        ModuleConfigBase = Atlas,
        ResultPath = _folder,
        ReportContentItems = document.GetReportItemKeys().Concat(document.GetReportItemSummaryKeys()).ToDictionary(meta => meta.ItemKey,
            meta => meta.ItemKey == "TableName"
                ? new ReportContentItemOption { Key = "TableName", TableNameOptions = [new ReportContentItemTableNames { Name = "脑叶", Value = "BrainLobes" }] }
                : new ReportContentItem { Key = meta.ItemKey, Value = values.GetValueOrDefault(meta.ItemKey, "-") })
    };

    private string[] Pdf(IReportDocument document)
    {
        var path = Path.Combine(_folder, "report.pdf");
        document.GeneratePdf(path);
        using var pdf = PdfDocument.Open(path);
        // The CJK font maps some ideographs to their radical forms, which NFKC folds back.
        return pdf.GetPages().Select(page => page.Text.Normalize(NormalizationForm.FormKC)).ToArray();
    }

    [Theory]
    [InlineData(typeof(DefaultReportDocument))]
    [InlineData(typeof(TormeviaReportDocument))]
    [InlineData(typeof(VelsavanReportDocument))]
    public async Task AslReportShowsTheResultsScanInfoMosaicAndCbfUnit(Type type)
    {
        // The result's scan info as the program reads it: the loader, then the config service.
        File.WriteAllText(Path.Combine(_folder, "additional_info.json"), """
            { "ScanInfo": { "PatientName": "张三", "PatientID": "P1", "PatientSex": "F", "PatientAge": "060Y", "StudyDate": "20240301",
              "PatientBirthDate": "19640229", "ManufacturerModelName": "Scanner X", "ASLType": "3D", "PLD": 1525 } }
            """);
        await LoopbackServer.Get<IDataBlockLoader>().LoadData(new DataBlock(_folder) { ResultPath = _folder });
        var document = (IReportDocument)Activator.CreateInstance(type)!;
        document.SetReportContent(Content(document, new(LoopbackServer.Get<IConfigService>().GetScanInfoDictionary())));

        var pages = Pdf(document);

        Assert.Equal(2, pages.Length);
        Assert.Contains("张三", pages[0]);
        Assert.Contains("19640229", pages[0]);
        Assert.Contains("ScannerX", pages[0].Replace(" ", ""));
        Assert.Contains("[ASL,3D,[1525]ms]", pages[0].Replace(" ", ""));
        Assert.Contains("CBF(ml/100g/min)", pages[0]);
        Assert.Contains("脑血流量", pages[1]);
    }

    [Fact]
    public void ClinicReportSumsUpReducedRegions()
    {
        // Colour code 2 marks a region: right absolute (1), left absolute (0), left-right difference (6),
        // whose side is the lower of the two absolute values.
        object Region(string name, int[] colors, double left, double right) =>
            new { DisplayName = name, Values = new[] { left, right, 0, 0, 0, 0, 0 }, Colors = colors, ReferenceValue = new[] { "40-60", null } };
        File.WriteAllText(Path.Combine(_folder, "atlas", "AnImage_BrainLobes.json"), JsonSerializer.Serialize(new
        {
            Regions = new[] { Region("额叶", [0, 2, 0, 0, 0, 0, 0], 50, 30), Region("顶叶", [2, 0, 0, 0, 0, 0, 2], 20, 45), Region("枕叶", [0, 0, 0, 0, 0, 0, 0], 50, 50) }
        }));

        var items = new ZalveniaReportDocument().GenerateReportItems(Atlas, _folder);

        Assert.Equal(("额叶右侧，顶叶左侧", "顶叶左侧", "放射科"), (items["BrainLobesAbs"], items["BrainLobesLrDiff"], items["Department"]));
        Assert.False(items.ContainsKey("ArterialTerritoriesAbs"));

        // Drawn by a second instance, which has no table to draw (see the class comment).
        var document = new ZalveniaReportDocument();
        document.SetReportContent(Content(document, new(items) { ["PatientName"] = "李四", ["Doctor"] = "王医生" }));
        var pages = Pdf(document);

        Assert.Equal(2, pages.Length);
        Assert.Contains("李四", pages[0]);
        Assert.Contains("小结", pages[1]);
        Assert.Contains(items["BrainLobesAbs"].Normalize(NormalizationForm.FormKC), pages[1]);
        Assert.Contains("王医生", pages[1]);
    }

    [Fact]
    public async Task ServerReportOfChosenModulesIsListedDownloadedPushedAndDeleted()
    {
        await using var loopback = await LoopbackServer.Start();
        var client = LoopbackServer.Client();
        var server = LoopbackServer.Get<IServerHandler>();
        var key = (await client.ProcessData(loopback.Package("Doe^Rep", "R1"), CancellationToken.None)).Key;
        for (var i = 0; (await client.CheckServerJobList(8, 0)).DataList.Single().Status != 4 && i < 50; i++)
            await Task.Delay(100);

        var json = new SelectReportModuleJson
        {
            Key = key, Title = "Stroke", DisplayModules = new ReportModules
            {
                BrainRoi = true, ReportModuleAal = false, ShowRoiLocation = true, RegionalPerfusion = ["AnImage_ASPECTS"], ParamColorImg = [],
                Cbf = [new ReportModulesRoiData { Name = "core_l", Unfold = ["M1"] }], RestrictedDiffusion = [], Att = [], Acbv = [],
                AnteriorAspects = [], PosteriorAspects = []
            }
        };
        var pdf = Path.Combine(_folder, "Doe_Stroke.pdf");
        Assert.Equal((true, "DownloadReportSuccess"), await server.SelectReportModule(pdf, json, CancellationToken.None));
        using (var report = PdfDocument.Open(pdf))
            Assert.Contains("cbf: core_l (M1)", report.GetPage(1).Text);
        // A second report of that title replaces the first only when asked to.
        Assert.True((await server.SelectReportModule(pdf, json with { Override = true }, CancellationToken.None)).Item1);

        var item = Assert.Single(await server.GetReportList(key));
        Assert.Equal("Stroke", item.Title);
        var copy = Path.Combine(_folder, "copy.pdf");
        Assert.Equal((true, "DownloadReportSuccess"), await server.DownloadReport(key, item.Id, copy, CancellationToken.None));
        Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(copy));
        Assert.Equal((true, "PushToPacsSuccess"), await server.PushToPacs(key, item.Id));
        Assert.Single(Directory.GetDirectories(loopback.Folder, "pacs", SearchOption.AllDirectories).SelectMany(Directory.GetFiles));
        await server.DeleteReport(key, item.Id);
        Assert.Empty(await server.GetReportList(key));
        Assert.Equal((false, "ExportFailed"), await server.DownloadReport(key, item.Id, copy, CancellationToken.None));
    }
}
