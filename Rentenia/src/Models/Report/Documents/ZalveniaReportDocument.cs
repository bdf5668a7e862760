/*
 * Builds a QuestPDF report for perfusion results and supplies the item keys and summary text that
 * fill it. GenerateReportItems reads each configured perfusion table's JSON from the result
 * folder, turns flagged regions into summary strings and records each table key's JSON path in
 * _atlasKeys. SetReportContent stores the ReportContent that every compose method reads. Compose
 * always emits a first page of patient fields and the mosaic image. It adds a second page of
 * perfusion tables, ASPECTS scores and a summary only when a table option is checked or all three
 * ASPECTS files exist. RefreshReportItemSummary adds or removes a table's items just ahead of the
 * Summary entry in an editable list.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using Rentenia.Models.Data;
using Rentenia.Utility;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Rentenia.Models.Report.Documents;

public class ZalveniaReportDocument : IReportDocument
{
    /// <summary>
    /// SetReportContent must run first, because the page callbacks, the ASPECTS paths and the table
    /// checks all read _reportContent.
    /// </summary>
    public void Compose(IDocumentContainer container)
    {
        container.Page(page =>
        {
            page.Margin(20);
            page.Content().PaddingHorizontal(10).Element(ComposeFirstPageContent);
            page.Footer().Element(ComposeFooter);
        });

        // The paths are rebuilt from the current ResultPath on each call. They must be set before
        // the second page is composed, because ComposeSecondPageContent checks the same three
        // files again.
        _aspectsJsonPaths =
        [
            Path.Join(_reportContent.ResultPath, "roi", "anterior_aspects_l.json"),
            Path.Join(_reportContent.ResultPath, "roi", "anterior_aspects_r.json"),
            Path.Join(_reportContent.ResultPath, "roi", "posterior_aspects.json")
        ];

        var aspects = false;

        // A TableName item that is not a ReportContentItemOption leaves the flag false, so only
        // the ASPECTS files can still bring in the second page.
        if (_reportContent.ReportContentItems.TryGetValue("TableName", out var option))
        {
            if (option is ReportContentItemOption o)
            {
                aspects = o.TableNameOptions.Any(opt => opt.IsChecked);
            }
        }

        // All three files must exist. Two out of three does not count and leaves the flag as the
        // table options set it.
        if (File.Exists(_aspectsJsonPaths[0]) && File.Exists(_aspectsJsonPaths[1]) &&
            File.Exists(_aspectsJsonPaths[2]))
        {
            aspects = true;
        }

        if (!aspects)
        {
            return;
        }

        container.Page(page =>
        {
            page.Margin(20);
            page.Header().Element(ComposeHeader);
            page.Content().Element(ComposeSecondPageContent);
            page.Footer().Element(ComposeFooter);
        });
    }

    public void SetReportContent(ReportContent reportContent)
    {
        _reportContent = reportContent;
    }

    /// <summary>
    /// Patient and study fields the report reads by key. The first and second page callbacks index
    /// ReportContentItems with these keys directly, so each one must be present.
    /// </summary>
    public List<ReportItemMeta> GetReportItemKeys()
    {
        return
        [
            new ReportItemMeta { ItemKey = "PatientID", MaxTextLength = 30 },
            new ReportItemMeta { ItemKey = "PatientName", MaxTextLength = 10 },
            new ReportItemMeta { ItemKey = "PatientSex", MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = "PatientAge", MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = "StudyDate", MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = "ASLType", MaxTextLength = 6 },
            new ReportItemMeta { ItemKey = "ReportDate", MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = "PLD", MaxTextLength = 20 },
            new ReportItemMeta { ItemKey = "Department", MaxTextLength = 20 },
            new ReportItemMeta { ItemKey = "StudyItems", MaxTextLength = 20 },
            new ReportItemMeta { ItemKey = "StudySubItems", MaxTextLength = 20 },
            new ReportItemMeta { ItemKey = "Doctor", MaxTextLength = 20 }
        ];
    }

    /// <summary>
    /// For a table key K, GenerateReportItems fills KAbs and KLrDiff, which matches the Abs and
    /// LrDiff pairs listed here.
    /// </summary>
    public List<ReportItemMeta> GetReportItemSummaryKeys()
    {
        return
        [
            new ReportItemMeta { ItemKey = "TableName", MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = "BrainLobesAbs", MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = "BrainLobesLrDiff", MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = "ArterialTerritoriesAbs", MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = "ArterialTerritoriesLrDiff", MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = "CerebrumCerebellumAbs", MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = "CerebrumCerebellumLrDiff", MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = "Summary", MaxTextLength = -1 }
        ];
    }

    public Dictionary<string, string> GenerateReportItems(ModuleConfigBase moduleConfig, string resultPath)
    {
        // These three defaults are returned even when no perfusion tables can be read.
        var reportItemMap = new Dictionary<string, string>
        {
            { "Department", "放射科" },
            { "StudyItems", "全脑血流灌注" },
            { "StudySubItems", "MR颅脑" }
        };

        // The early return leaves _atlasKeys as a previous call left it, because the Clear below
        // is skipped.
        if (moduleConfig is not AtlasModuleConfig perfusionDataConfigs ||
            perfusionDataConfigs.PerfusionTables == null)
        {
            return reportItemMap;
        }

        // After the Clear, only tables whose JSON exists in this call can be drawn on the second
        // page.
        _atlasKeys.Clear();

        foreach (var perfusionTable in perfusionDataConfigs.PerfusionTables)
        {
            var absRegions = new List<string>();
            var lrDiffRegions = new List<string>();

            string jsonPath =
                Path.Combine(resultPath, perfusionDataConfigs.ValueJson.ReplaceServerString(perfusionTable));

            // A missing JSON file adds no Abs or LrDiff items and no _atlasKeys entry for that
            // table, so its table is not drawn.
            if (!File.Exists(jsonPath))
            {
                continue;
            }

            // get calculation json summary
            var perfusionKey = perfusionTable.TrimPrefix("AnImage_");
            // Keys are matched against TableNameOptions values in ComposeSecondPageContent. If two
            // tables trim to the same key, the first path is kept.
            _atlasKeys.TryAdd(perfusionKey, jsonPath);
            var absKey = perfusionKey + "Abs";
            var lrDiffKey = perfusionKey + "LrDiff";
            var result = JsonSerializer.Deserialize<PerfusionDataJson>(File.ReadAllText(jsonPath),
                UtilityExtensions.JsonSerializerOptions);

            foreach (var region in result.Regions)
            {
                // set reduced regions
                if (region.Colors[1] == 2)
                {
                    // Colors index 1 is paired with the 右侧 suffix and index 0 with 左侧. Both checks
                    // compare against 2, so one region can add two entries.
                    absRegions.Add($"{region.DisplayName}右侧");
                }

                if (region.Colors[0] == 2)
                {
                    absRegions.Add($"{region.DisplayName}左侧");
                }

                // set lr diff regions
                if (region.Colors[6] == 2)
                {
                    // Names the side with the lower value. For example, Values [30, 45] gives 左侧,
                    // while equal values fall to 右侧.
                    lrDiffRegions.Add(
                        $"{region.DisplayName}{(region.Values[0] < region.Values[1] ? "左侧" : "右侧")}");
                }
            }

            // Entries are joined with a full-width comma. A table with no flagged regions gets "/"
            // from GetSummaryString instead of an empty string.
            reportItemMap[absKey] = GetSummaryString(string.Join("，", absRegions));
            reportItemMap[lrDiffKey] = GetSummaryString(string.Join("，", lrDiffRegions));
        }

        // Summary always starts empty. It is still added when the table loop skipped every table.
        reportItemMap.Add("Summary", "");

        return reportItemMap;
    }

    /// <summary>
    /// Finds the Summary anchor before the null check, so a list with no key starting with
    /// "Summary" throws from First even when param is null.
    /// </summary>
    public void RefreshReportItemSummary(ObservableCollection<ReportContentItem> reportContentItems,
        ReportContentItemTableNames param)
    {
        var header = reportContentItems.First(n => n.Key.StartsWith("Summary"));
        if (param == null)
        {
            return;
        }

        if (param.IsChecked)
        {
            // Items come from the stored report content, not from the list, so they can be put
            // back after an earlier removal.
            var tableItems = _reportContent.ReportContentItems.Where(n => n.Key.StartsWith(param.Value)).ToDictionary();
            foreach (var key in tableItems.Keys)
            {
                // Each insert goes at the anchor's current index, which pushes the anchor down.
                // For example, with Summary at 3, A goes in at 3 and B at 4, giving A, B, Summary.
                reportContentItems.Insert(reportContentItems.IndexOf(header), tableItems[key]);
            }
        }
        else
        {
            // ToList copies the matches first, so removing from the observable collection does not
            // break the enumeration.
            foreach (var riItem in reportContentItems.Where(n => n.Key.StartsWith(param.Value)).ToList())
            {
                reportContentItems.Remove(riItem);
            }
        }
    }

    /// <summary>
    /// A blank or whitespace-only summary is shown as "/".
    /// </summary>
    private string GetSummaryString(string summary)
    {
        return string.IsNullOrWhiteSpace(summary) ? "/" : summary;
    }

    /// <summary>
    /// Repeated on the second page only. Compose does not give the first page a header.
    /// </summary>
    private void ComposeHeader(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Row(row =>
            {
                row.RelativeItem().TextValueHeader("ID号：", _reportContent.ReportContentItems["PatientID"].Value, 2, 10);
                row.RelativeItem().TextValueHeader("姓名：", _reportContent.ReportContentItems["PatientName"].Value, 1, 10);
                row.RelativeItem(1.1f).TextValueHeader("检查时间：", _reportContent.ReportContentItems["StudyDate"].Value, 2, 10);
                row.RelativeItem(1.1f).TextValueHeader("报告日期：", _reportContent.ReportContentItems["ReportDate"].Value, 2, 10);
            });
            // 分割线
            column.Item().PaddingVertical(5).LineHorizontal(1);
        });
    }

    /// <summary>
    /// Shared by both pages. The page number comes from QuestPDF's CurrentPageNumber.
    /// </summary>
    private void ComposeFooter(IContainer container)
    {
        container.Column(column =>
        {
            // 分割线
            column.Item().PaddingVertical(5).LineHorizontal(1);
            column.Item().Row(row =>
            {
                row.RelativeItem(2).Label("以上结果由ASL后处理生成，仅供临床医师参考", 10);
                row.RelativeItem().TextValue("报告日期：", _reportContent.ReportContentItems["ReportDate"].Value, 2, 13.5f);
            });
            // page number
            column.Item().AlignRight().Text(text => text.CurrentPageNumber());
        });
    }

    /// <summary>
    /// Every lookup here indexes the dictionary directly, so a missing key from GetReportItemKeys
    /// throws while the page is composed.
    /// </summary>
    private void ComposeFirstPageContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().AlignCenter().PaddingTop(10).Text(text =>
            {
                text.Span("示范诊疗中心").FontSize(20).Bold().LetterSpacing(0.1f).FontFamily("Source Han Sans");
            });
            column.Item().AlignCenter().PaddingTop(10).Text(text =>
            {
                text.Span("影像检查报告单").FontSize(20).Bold().LetterSpacing(0.1f).FontFamily("Source Han Sans");
            });
            column.Item().Height(10);
            column.Item().Row(row =>
            {
                row.RelativeItem(2).TextValue("检查类型：", "MR", 2, 13.5f);
                row.RelativeItem().TextValue("检查时间：", _reportContent.ReportContentItems["StudyDate"].Value, 2, 13.5f);
            });
            column.Item().PaddingTop(4).PaddingVertical(4).LineHorizontal(1);
            column.Item().Row(row =>
            {
                row.RelativeItem(1.15f).TextValue("姓名：", _reportContent.ReportContentItems["PatientName"].Value, 1, 13.5f);
                row.RelativeItem(0.7f).TextValue("性别：", _reportContent.ReportContentItems["PatientSex"].Value, 2, 13.5f);
                row.RelativeItem(0.7f).TextValue("年龄：", _reportContent.ReportContentItems["PatientAge"].Value, 2, 13.5f);
                row.RelativeItem().TextValue("ID号：", _reportContent.ReportContentItems["PatientID"].Value, 2, 13.5f);
            });
            column.Item().PaddingVertical(4).Row(row =>
            {
                row.RelativeItem().TextValue("申请科室：", _reportContent.ReportContentItems["Department"].Value, 2, 13.5f);
                row.RelativeItem().TextValue("检查子类：", _reportContent.ReportContentItems["StudySubItems"].Value, 2, 13.5f);
                row.RelativeItem().TextValue("检查项目：", _reportContent.ReportContentItems["StudyItems"].Value, 2, 13.5f);
            });
            column.Item().PaddingBottom(4).Row(row =>
            {
                // Builds one technique line from ASLType and PLD, with the PLD value in brackets
                // followed by ms.
                row.RelativeItem().TextValue("检查技术：",
                    $"[头颅,平扫][ASL, {_reportContent.ReportContentItems["ASLType"].Value}, [{_reportContent.ReportContentItems["PLD"].Value}] ms]", 2, 13.5f);
            });

            column.Item().PaddingBottom(4).PaddingVertical(4).LineHorizontal(1);

            // Without an AtlasModuleConfig the page stops after the patient block, with no mosaic
            // image and no colour bar.
            if (_reportContent.ModuleConfigBase is not AtlasModuleConfig moduleConfig)
            {
                return;
            }

            column.Item().PaddingVertical(5).Text("全脑灌注成像如下:")
                .FontSize(13.5f).SemiBold().FontFamily("Source Han Sans");

            // Loads the mosaic from ResultPath joined with MosaicFilePath and fits it within 450
            // by 450.
            column.Item().PaddingTop(20).AlignCenter().MaxHeight(450).MaxWidth(450).Image(Image.FromFile(Path.Combine(
                _reportContent.ResultPath,
                moduleConfig.MosaicFilePath)));

            // An empty Unit skips the colour bar and leaves Range unread.
            if(string.IsNullOrEmpty(moduleConfig.Unit))
                return;
            
            // Range is read at index 0 as the bar's minimum and index 1 as its maximum.
            var min = $"{moduleConfig.Range[0]}";
            var max = $"{moduleConfig.Range[1]}";
            
            
            column.Item().ComposeOrangeGreenColorBar(min, max, $"CBF({moduleConfig.Unit})", 200);
        });
    }

    private void ComposeSecondPageContent(IContainer container)
    {
        container.Column(column =>
        {
            // calc atlas
            bool hasReportItem = false;
            if (_reportContent.ReportContentItems.TryGetValue("TableName", out var option))
            {
                if (option is ReportContentItemOption o)
                {
                    hasReportItem = o.TableNameOptions.Any(opt => opt.IsChecked);

                    foreach (var pOption in o.TableNameOptions)
                    {
                        // A table is drawn only when its option is checked and GenerateReportItems
                        // recorded a non-blank path for its key. Its title comes from the resource
                        // key ReportItem{key}TableName.
                        if (_atlasKeys.TryGetValue(pOption.Value, out var source) &&
                            pOption.IsChecked && !string.IsNullOrWhiteSpace(source))
                        {
                            column.Item().ComposePerfusionTable(
                                RenteniaUtility.GetResourceByResourceKey($"ReportItem{pOption.Value}TableName"), source);
                        }
                    }
                }

                if (hasReportItem)
                {
                    // The unit note follows any checked option, even when no table was drawn for
                    // it.
                    column.Item().AlignRight().LightLabel("脑血流量(Cerebral Blood Flow, CBF)单位: (ml/(100g·min))", 10);
                }
            }

            // This repeats the check from Compose, so a page added only for checked tables has no
            // ASPECTS table if any of the three files is missing.
            if (File.Exists(_aspectsJsonPaths[0]) && File.Exists(_aspectsJsonPaths[1]) &&
                File.Exists(_aspectsJsonPaths[2]))
            {
                column.Item().ComposeAspectsTable("ASPECTS评分如下：", _aspectsJsonPaths);
            }

            // The summary table is shown only when a table option is checked. An ASPECTS-only page
            // has none.
            if (hasReportItem)
            {
                // summary
                column.Item().ComposeSummaryTable("小结：", _reportContent.ReportContentItems);
            }
        });
    }

    /// <summary>
    /// Empty until Compose fills it. ComposeSecondPageContent indexes it directly, so it must not
    /// run before Compose.
    /// </summary>
    private string[] _aspectsJsonPaths = [];

    /// <summary>
    /// Maps each trimmed table key to its JSON path. Only GenerateReportItems fills it.
    /// </summary>
    private readonly Dictionary<string, string> _atlasKeys = new();
    /// <summary>
    /// Starts as an empty ReportContent until SetReportContent replaces it. The compose methods
    /// expect the replaced one.
    /// </summary>
    private ReportContent _reportContent = new();
}

/// <summary>
/// Pairs a report item key with its MaxTextLength value. The properties are init-only, so instances
/// are fixed once created.
/// </summary>
public readonly record struct ReportItemMeta
{
    public string ItemKey { get; init; }
    public int MaxTextLength { get; init; }
}
