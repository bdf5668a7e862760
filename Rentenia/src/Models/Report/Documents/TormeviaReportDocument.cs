/*
 * Lays out an ASL perfusion report as a QuestPDF document from the ReportContent given to
 * SetReportContent. Set the content before Compose, because every page reads its items. The first
 * page shows the logo header, the patient and scan fields, and for atlas modules the mosaic image
 * and colour bar. A second page with perfusion tables is added only for atlas modules.
 * GetReportItemKeys lists the content keys the layout reads, and the summary and generation
 * methods return empty results.
 */
using System.Collections.ObjectModel;
using System.IO;
using Rentenia.Models.Data;
using Rentenia.Utility;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Image = QuestPDF.Infrastructure.Image;


namespace Rentenia.Models.Report.Documents;

public class TormeviaReportDocument : IReportDocument
{
    /// <summary>
    /// Starts as an empty content object until SetReportContent replaces it.
    /// </summary>
    private ReportContent _reportContent = new();
    /// <summary>
    /// The logo is loaded once per instance from a WPF pack resource URI and reused by the header.
    /// </summary>
    private readonly Image _logo =
        QuestPdfTemplate.LoadImageFromUri("pack://application:,,,/Rentenia;Component/Resources/Images/Report/tormevia.png");
    #region 页面

    public void Compose(IDocumentContainer container)
    {
        container.Page(page  =>
        {
            page.Margin(20);
            page.Header()
                .PaddingTop(10)
                .Element(ComposeHeader);
            page.Content()
                .PaddingHorizontal(10)
                .Element(ComposeFirstPageContent);
            page.Footer().Column(column =>
            {
                column.Item().PaddingVertical(5).LineHorizontal(1);
                column.Item().Row(row =>
                {
                    row.RelativeItem(2).Label("以上结果由ASL后处理生成，仅供临床医师参考", 10);
                    // Reads "ReportDate" from the content items, so that key must be present for
                    // either page to render.
                    row.RelativeItem(1).TextValue("报告日期：", _reportContent.ReportContentItems["ReportDate"].Value);
                });
                column.Item().AlignRight().Text(text =>
                {
                    // Page numbers come from QuestPDF while it lays out the pages, so the second
                    // page shows 2.
                    text.CurrentPageNumber();
                });
            });
        });
        
        // Non-atlas modules stop after a single page.
        if(_reportContent.ModuleConfigBase is not AtlasModuleConfig atlasModuleConfig)
            return;
        
        container.Page(page  =>
        {
            page.Margin(20);
            page.Content()
                .Element(container1 => ComposeSecondPageContent(container1, atlasModuleConfig));
            page.Footer().Column(column =>
            {
                column.Item().PaddingVertical(5).LineHorizontal(1);
                column.Item().Row(row =>
                {
                    row.RelativeItem(2).Label("以上结果由ASL后处理生成，仅供临床医师参考", 10);
                    row.RelativeItem(1).TextValue("报告日期：", _reportContent.ReportContentItems["ReportDate"].Value);
                });
                column.Item().AlignRight().Text(text =>
                {
                    text.CurrentPageNumber();
                });
            });
        });

    }

    #endregion

    public void SetReportContent(ReportContent reportContent)
    {
        _reportContent = reportContent;
    }

    public List<ReportItemMeta> GetReportItemKeys()
    {
        return
        [
            new ReportItemMeta
            {
                // These keys match the ones that ComposeFirstPageContent and the footers read from
                // ReportContentItems.
                ItemKey = "PatientID",
                MaxTextLength = 30
            },
            new ReportItemMeta
            {
                ItemKey = "PatientName",
                MaxTextLength = 10
            },
            new ReportItemMeta
            {
                ItemKey = "PatientSex",
                MaxTextLength = -1
            },
            new ReportItemMeta
            {
                ItemKey = "PatientBirthDate",
                MaxTextLength = -1
            },
            new ReportItemMeta
            {
                ItemKey = "ManufacturerModelName",
                MaxTextLength = 20
            },
            new ReportItemMeta
            {
                ItemKey = "StudyDate",
                MaxTextLength = -1
            },
            new ReportItemMeta
            {
                ItemKey = "ASLType",
                MaxTextLength = 6
            },
            new ReportItemMeta
            {
                ItemKey = "ReportDate",
                MaxTextLength = -1
            },
            new ReportItemMeta
            {
                ItemKey = "PLD",
                MaxTextLength = 20
            }
        ];
    }

    public List<ReportItemMeta> GetReportItemSummaryKeys()
    {
        return [];
    }

    public Dictionary<string, string> GenerateReportItems(ModuleConfigBase moduleConfig, string resultPath)
    {
        return new Dictionary<string, string>();
    }

    public void RefreshReportItemSummary(ObservableCollection<ReportContentItem> reportContentItems,
        ReportContentItemTableNames param)
    {
        
    }

    #region 报告方法

    /// <summary>
    /// 公司 logo
    /// </summary>
    /// <param name="container"></param>
    private void ComposeHeader(IContainer container)
    {
        container.Column(column =>
        {
            // Negative top padding pulls the logo up toward the page margin, and the width cap
            // keeps it at most 160 points wide.
            column.Item().AlignCenter().PaddingTop(-10).MaxWidth(160).Image(_logo);
            column.Item().AlignCenter().PaddingTop(10).Text(text =>
            {
                text.Span("ASL专用后处理结果").LetterSpacing(0.2f).WordSpacing(0.2f).Bold()
                    .FontSize(20).FontFamily("Source Han Sans");
            });
        });
    }

    /// <summary>
    /// 姓名性别，身份证等
    /// </summary>
    /// <param name="container"></param>
    private void ComposeFirstPageContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Height(10);
            column.Item().Row(row =>
            {
                row.RelativeItem(2).TextValue("ID号：", _reportContent.ReportContentItems["PatientID"].Value);
            });
            column.Item().PaddingVertical(4).PaddingTop(4).LineHorizontal(1);
            column.Item().Row(row =>
            {
                row.RelativeItem(1.24f).TextValue("姓名：", _reportContent.ReportContentItems["PatientName"].Value, 1);
                row.RelativeItem(0.76f).TextValue("性别：", _reportContent.ReportContentItems["PatientSex"].Value);
                row.RelativeItem(1).TextValue("出生日期：", _reportContent.ReportContentItems["PatientBirthDate"].Value);
            });
            column.Item().PaddingVertical(4).Row(row =>
            {
                row.RelativeItem(2).TextValue("设备名称：", _reportContent.ReportContentItems["ManufacturerModelName"].Value);
                row.RelativeItem(1).TextValue("检查时间：", _reportContent.ReportContentItems["StudyDate"].Value);
            });
            column.Item().PaddingBottom(4).Row(row =>
            {
                // For ASLType "pCASL" and PLD "1525", this prints "[头颅,平扫][ASL, pCASL, [1525]
                // ms]".
                row.RelativeItem(1).TextValue("部位：",
                    $"[头颅,平扫][ASL, {_reportContent.ReportContentItems["ASLType"].Value}, [{_reportContent.ReportContentItems["PLD"].Value}] ms]");
            });
            column.Item().PaddingBottom(4).PaddingVertical(4).LineHorizontal(1);
            column.Item().PaddingVertical(5).Text("全脑灌注成像如下:").FontSize(13.5f).SemiBold().FontFamily("Source Han Sans");
            // Non-atlas modules end the page content after the heading.
            if(_reportContent.ModuleConfigBase is not AtlasModuleConfig atlasModuleConfig)
                return;
            // The mosaic path is relative to ResultPath and is read from disk while composing. The
            // image is limited to a 450-point square.
            column.Item().PaddingTop(20).AlignCenter().MaxHeight(450).MaxWidth(450).Image(Image.FromFile(Path.Combine(_reportContent.ResultPath, atlasModuleConfig.MosaicFilePath)));
            // Without a unit, the colour bar is left out.
            if(String.IsNullOrEmpty(atlasModuleConfig.Unit))
                return;
            
            // Range values are turned into text with default formatting and become the bar's end
            // labels, which are titled "CBF(unit)".
            var min = $"{atlasModuleConfig.Range![0]}";
            var max = $"{atlasModuleConfig.Range[1]}";
            QuestPdfTemplate.ComposeOrangeGreenColorBar(column.Item(), min, max, "CBF(" + atlasModuleConfig.Unit + ")");
            
        });
    }

    /// <summary>
    /// 全脑灌注成像相关
    /// </summary>
    /// <param name="container"></param>
    /// <param name="atlasModuleConfig"></param>
    private IContainer ComposeSecondPageContent(IContainer container, AtlasModuleConfig atlasModuleConfig)
    {

        // With no table list, the second page holds only its footer.
        if(atlasModuleConfig.PerfusionTables is null)
            return container;

        container.Column(column =>
        {
            foreach (var perfusionTableKey in atlasModuleConfig.PerfusionTables)
            {
                // Each table key is substituted into the ValueJson template, and the result is
                // resolved against ResultPath. Keys whose file does not exist are skipped.
                var absolutePath = Path.Combine(_reportContent.ResultPath, RenteniaUtility.ReplaceServerString(atlasModuleConfig.ValueJson, perfusionTableKey));
                if (File.Exists(absolutePath))
                {
                    // The table title comes from a resource key built from the table key with its
                    // "AnImage_" prefix trimmed. For example, "AnImage_Lobe" gives
                    // "ReportItemLobeTableName".
                    column.Item().ComposePerfusionTable(RenteniaUtility.GetResourceByResourceKey("ReportItem" + RenteniaUtility.TrimPrefix(perfusionTableKey, "AnImage_") + "TableName"), absolutePath);
                }
            }

            // The CBF unit note follows the tables even when every table file was skipped.
            column.Item().AlignRight().LightLabel("脑血流量(Cerebral Blood Flow, CBF)单位: (ml/(100g·min))", 10);
        });

        // Returns the same container it was given, with or without content.
        return container;
    }
 
    #endregion
}
