/*
 * Builds a QuestPDF report from the ReportContent given to SetReportContent. The first page holds
 * a logo and title header, patient and study fields read by key from ReportContentItems, and a
 * footer. When the module config is an AtlasModuleConfig, that page adds a mosaic image and an
 * optional color bar, and a second page lists the perfusion tables. SetReportContent must run
 * before Compose, because Compose indexes the dictionary directly and an absent key throws
 * KeyNotFoundException. GetReportItemKeys names the keys and text limits the document expects; the
 * summary and generation methods return empty results.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Rentenia.Models.Data;
using Rentenia.Utility;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace Rentenia.Models.Report.Documents;

public class VelsavanReportDocument : IReportDocument, IDocument
{
    /// <summary>
    /// Starts as an empty ReportContent so the field is never null, but its dictionary has no keys
    /// yet.
    /// </summary>
    private ReportContent _reportContent = new();

    /// <summary>
    /// Loaded once when the document object is created and reused on each render; only
    /// ComposeHeader draws it.
    /// </summary>
    private readonly Image _logo = QuestPdfTemplate.LoadImageFromUri("pack://application:,,,/Rentenia;Component/Resources/Images/Report/velsavan.png");

    public void Compose(IDocumentContainer container)
    {
        container
            .Page(page =>
            {
                // QuestPDF measures in points by default, so this is a 20-point margin on every
                // side.
                page.Margin(20);

                page.Header()
                    .PaddingTop(10)
                    .Element(ComposeHeader);

                page.Content()
                    .PaddingHorizontal(10)
                    .Element(ComposeFirstPageContent);

                // Content that overflows continues on further pages, and QuestPDF repeats this
                // footer and the header on each of them.
                page.Footer()
                    .Column(column =>
                    {
                        column.Item().PaddingVertical(5).LineHorizontal(1);

                        column.Item().Row(row =>
                        {
                            // Relative weights 2:1 give the disclaimer two thirds of the row and
                            // the report date one third.
                            row.RelativeItem(2).Label("以上结果由ASL后处理生成，仅供临床医师参考", 10);

                            row.RelativeItem(1).TextValue("报告日期：", _reportContent.ReportContentItems[nameof(ReportContentName.ReportDate)].Value);
                        });

                        column.Item().AlignRight().Text(text =>
                        {
                            // Prints the number of the page being drawn, so each continued page
                            // gets its own number.
                            text.CurrentPageNumber();
                        });
                    });
            });

        // The second page exists only for atlas configs; the matched variable is handed to its
        // content builder.
        if (_reportContent.ModuleConfigBase is AtlasModuleConfig atlasModuleConfig)
        {
            container
                .Page(page =>
                {
                    // This page has no header; its footer repeats the first page's footer so both
                    // pages look alike.
                    page.Margin(20);

                    page.Content()
                        .Element(_ => ComposeSecondPageContent(_, atlasModuleConfig));

                    page.Footer()
                        .Column(column =>
                        {
                            column.Item().PaddingVertical(5).LineHorizontal(1);

                            column.Item().Row(row =>
                            {
                                row.RelativeItem(2).Label("以上结果由ASL后处理生成，仅供临床医师参考", 10);

                                row.RelativeItem(1).TextValue("报告日期：", _reportContent.ReportContentItems[nameof(ReportContentName.ReportDate)].Value);
                            });

                            column.Item().AlignRight().Text(text =>
                            {
                                text.CurrentPageNumber();
                            });
                        });
                });
        }
    }

    /// <summary>
    /// Stores the reference, so later edits to the same ReportContent object show up in the next
    /// Compose.
    /// </summary>
    public void SetReportContent(ReportContent reportContent)
    {
        _reportContent = reportContent;
    }

    /// <summary>
    /// Every key that Compose reads appears here, so a caller that fills all nine keys avoids the
    /// dictionary lookups failing.
    /// </summary>
    public List<ReportItemMeta> GetReportItemKeys()
    {
        return
        [
            new ReportItemMeta { ItemKey = nameof(ReportContentName.PatientID), MaxTextLength = 30 },
            new ReportItemMeta { ItemKey = nameof(ReportContentName.PatientName), MaxTextLength = 10 },
            new ReportItemMeta { ItemKey = nameof(ReportContentName.PatientSex), MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = nameof(ReportContentName.PatientBirthDate), MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = nameof(ReportContentName.ManufacturerModelName), MaxTextLength = 20 },
            new ReportItemMeta { ItemKey = nameof(ReportContentName.StudyDate), MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = nameof(ReportContentName.ASLType), MaxTextLength = 6 },
            new ReportItemMeta { ItemKey = nameof(ReportContentName.ReportDate), MaxTextLength = -1 },
            new ReportItemMeta { ItemKey = nameof(ReportContentName.PLD), MaxTextLength = 20 },
        ];
    }

    /// <summary>
    /// This document has no summary items.
    /// </summary>
    public List<ReportItemMeta> GetReportItemSummaryKeys()
    {
        return [];
    }

    /// <summary>
    /// Both arguments are ignored and an empty dictionary is returned.
    /// </summary>
    public Dictionary<string, string> GenerateReportItems(ModuleConfigBase moduleConfig, string resultPath)
    {
        return new Dictionary<string, string>();
    }

    public void RefreshReportItemSummary(ObservableCollection<ReportContentItem> reportContentItems, ReportContentItemTableNames param) { }

    /// <summary>
    /// The header appears only on the first page, since the second page defines none.
    /// </summary>
    private void ComposeHeader(IContainer container)
    {
        container
            .Column(column =>
            {
                // 添加logo
                column.Item()
                    .AlignCenter()
                    .PaddingTop(-10)
                    .MaxWidth(160)
                    .Image(_logo);

                // 添加文字
                column.Item()
                    .AlignCenter()
                    .PaddingTop(10)
                    .Text(text =>
                    {
                        // The title uses the same font family as the section heading in the page
                        // content.
                        text
                        .Span("ASL专用后处理结果")
                        .Bold()
                        .LetterSpacing(0.2f)
                        .WordSpacing(0.2f)
                        .FontSize(20)
                        .FontFamily("Source Han Sans");
                    });
            });
    }

    private void ComposeFirstPageContent(IContainer container)
    {
        container
            .Column(column =>
            {
                // Fixed 10-point spacer between the header and the first field row.
                column.Item().Height(10);

                // 第1行：ID
                column.Item().Row(row =>
                {
                    // As the only item in the row, it takes the full width whatever its weight.
                    row.RelativeItem(2).TextValue("ID号：", _reportContent.ReportContentItems[nameof(ReportContentName.PatientID)].Value);
                });

                // 水平线
                column.Item().PaddingVertical(4).PaddingTop(4).LineHorizontal(1);

                // 第2行：姓名、性别、出生日期
                column.Item().Row(row =>
                {
                    // Weights 1.24, 0.76 and 1 add up to 3, so name, sex and birth date get about
                    // 41%, 25% and 33% of the width.
                    row.RelativeItem(1.24f).TextValue("姓名：", _reportContent.ReportContentItems[nameof(ReportContentName.PatientName)].Value, 1);
                    row.RelativeItem(0.76f).TextValue("性别：", _reportContent.ReportContentItems[nameof(ReportContentName.PatientSex)].Value);
                    row.RelativeItem(1).TextValue("出生日期：", _reportContent.ReportContentItems[nameof(ReportContentName.PatientBirthDate)].Value);
                });

                // 第3行：设备名称、检查时间
                column.Item().PaddingVertical(4).Row(row =>
                {
                    row.RelativeItem(2).TextValue("设备名称：", _reportContent.ReportContentItems[nameof(ReportContentName.ManufacturerModelName)].Value);
                    row.RelativeItem(1).TextValue("检查时间：", _reportContent.ReportContentItems[nameof(ReportContentName.StudyDate)].Value);
                });

                // 第4行：部位
                column.Item().PaddingBottom(4).Row(row =>
                {
                    // With ASLType "pCASL" and PLD "1525" this reads "[头颅,平扫][ASL, pCASL, [1525]
                    // ms]"; the PLD value is wrapped in its own brackets.
                    row.RelativeItem(1).TextValue("部位：", $"[头颅,平扫][ASL, {_reportContent.ReportContentItems[nameof(ReportContentName.ASLType)].Value}, [{_reportContent.ReportContentItems[nameof(ReportContentName.PLD)].Value}] ms]");
                });

                // 水平线
                column.Item().PaddingVertical(4).PaddingBottom(4).LineHorizontal(1);

                // 第5行：全脑灌注成像
                column.Item().PaddingVertical(5)
                    .Text("全脑灌注成像如下:")
                    .FontSize(13.5f)
                    .SemiBold()
                    .FontFamily("Source Han Sans");

                // Returning leaves only this column lambda, so for other configs the page ends
                // after the heading.
                if (_reportContent.ModuleConfigBase is not AtlasModuleConfig atlasModuleConfig) return;

                // A relative MosaicFilePath is resolved under ResultPath; an absolute one is used
                // as is, because Path.Combine drops the earlier part.
                column.Item().PaddingTop(20).AlignCenter().MaxHeight(450).MaxWidth(450).Image(Image.FromFile(Path.Combine(_reportContent.ResultPath, atlasModuleConfig.MosaicFilePath)));

                // With no unit there is no color bar, and the page ends after the image.
                if (String.IsNullOrEmpty(atlasModuleConfig.Unit))
                {
                    return;
                }

                // Range needs at least two elements; its first and second values label the bar's
                // ends, formatted with the current culture.
                string minValue = $"{atlasModuleConfig.Range[0]}";
                string maxValue = $"{atlasModuleConfig.Range[1]}";

                // With Unit "ml/100g/min" the bar caption reads "CBF(ml/100g/min)".
                column.Item().ComposeOrangeGreenColorBar(minValue, maxValue, $"CBF({atlasModuleConfig.Unit})");
            });
    }

    /// <summary>
    /// Returns the same container it received, whether or not any tables were added.
    /// </summary>
    private IContainer ComposeSecondPageContent(IContainer container, AtlasModuleConfig atlasModuleConfig)
    {
        // With no table list the second page has only its footer.
        if (atlasModuleConfig.PerfusionTables == null)
        {
            return container;
        }

        container
            .Column(column =>
            {
                foreach (var item in atlasModuleConfig.PerfusionTables)
                {
                    // The file name comes from the ValueJson template, which
                    // RenteniaUtility.ReplaceServerString fills with the table name.
                    string filePath = Path.Combine(_reportContent.ResultPath, RenteniaUtility.ReplaceServerString(atlasModuleConfig.ValueJson, item));

                    // Tables whose file is missing are skipped, so the page lists only those
                    // present on disk.
                    if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
                    {
                        // The table title is a localized resource whose key is built from the
                        // table name after the "AnImage_" prefix is trimmed.
                        column.Item().ComposePerfusionTable(RenteniaUtility.GetResourceByResourceKey("ReportItem" + RenteniaUtility.TrimPrefix(item, "AnImage_") + "TableName"), filePath);
                    }
                }

                // This unit note is added even when no table file was found.
                column.Item()
                    .AlignRight()
                    .LightLabel("脑血流量(Cerebral Blood Flow, CBF)单位: (ml/(100g·min))");
            });

        return container;
    }
}
