/*
 * Lays out a QuestPDF ASL perfusion report from a ReportContent supplied through SetReportContent.
 * Compose always emits a first page with header, patient details and heading. It adds the mosaic
 * image, colour bar and a second page of perfusion tables only when ModuleConfigBase is an
 * AtlasModuleConfig. The page builders read values from ReportContentItems by the same keys that
 * GetReportItemKeys lists. The summary and item-generation members return empty results or do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rentenia.Models.Data;

using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Fluent;

using Image = QuestPDF.Infrastructure.Image;

namespace Rentenia.Models.Report.Documents
{
    public class DefaultReportDocument : IReportDocument
    {
        /// <summary>
        /// Compose reads whatever content was passed last to SetReportContent; until then it uses
        /// this freshly constructed instance.
        /// </summary>
        ReportContent _reportContent = new ReportContent();
        public void Compose(IDocumentContainer container)
        {
            // First page, built unconditionally; its footer is repeated identically on the second
            // page below.
            container.Page(page =>
            {
                //页边距设置
                page.Margin(20);

                //页头层
                page.Header()
                .PaddingTop(10)
                .Element(ComposeHeader);

                //页内容层
                page.Content()
                .PaddingHorizontal(10)
                .Element(ComposeFirstPageContent);

                //页脚
                page.Footer()
                .Column(column =>
                {

                    column.Item()
                    .PaddingVertical(5)
                    .LineHorizontal(1);
                    column.Item().Row(row =>
                    {
                        row.RelativeItem(2).Label("以上结果由ASL后处理生成，仅供临床医师参考", 10);
                        // The report date comes from the "ReportDate" item, one of the keys listed
                        // in GetReportItemKeys.
                        row.RelativeItem(1).TextValue("报告日期：", _reportContent.ReportContentItems["ReportDate"].Value, 2, 13.5f);
                    });
                    column.Item().AlignRight().Text(text => text.CurrentPageNumber());

                });
            });

            // Without an AtlasModuleConfig the document ends after one page, so there are no
            // perfusion tables.
            if (!(_reportContent.ModuleConfigBase is AtlasModuleConfig atlasModuleConfig)) return;

            // Second page: tables only, with no header, and the same footer as page one so both
            // pages show the disclaimer, report date and page number.
            container.Page(page =>
            {
                //页边距设置
                page.Margin(20);
                //页内容层
                page.Content()
                .Element(container1 => ComposeSecondPageContent(container1, atlasModuleConfig));

                //页脚
                page.Footer()
                .Column(column =>
                {


                    column.Item()
                    .PaddingVertical(5)
                    .LineHorizontal(1);
                    column.Item().Row(row =>
                    {
                        row.RelativeItem(2).Label("以上结果由ASL后处理生成，仅供临床医师参考", 10);
                        row.RelativeItem(1).TextValue("报告日期：", _reportContent.ReportContentItems["ReportDate"].Value, 2, 13.5f);
                    });
                    column.Item().AlignRight().Text(text => text.CurrentPageNumber());

                });
            });
        }

        /// <summary>
        /// Replaces the content reference; nothing is copied, and the next Compose call reads this
        /// object.
        /// </summary>
        public void SetReportContent(ReportContent reportContent)
        {
            _reportContent = reportContent;
        }

        /// <summary>
        /// Declares every ReportContentItems key the page builders read, so each key used by
        /// Compose appears here.
        /// </summary>
        public List<ReportItemMeta> GetReportItemKeys()
        {
            List<ReportItemMeta> keys =
            [
                new ReportItemMeta() { ItemKey = "PatientID", MaxTextLength = 30 },
                new ReportItemMeta() { ItemKey = "PatientName", MaxTextLength = 10 },
                new ReportItemMeta() { ItemKey = "PatientSex", MaxTextLength = -1 },
                new ReportItemMeta() { ItemKey = "PatientBirthDate", MaxTextLength = -1 },
                new ReportItemMeta() { ItemKey = "ManufacturerModelName", MaxTextLength = 20 },
                new ReportItemMeta() { ItemKey = "StudyDate", MaxTextLength = -1 },
                new ReportItemMeta() { ItemKey = "ASLType", MaxTextLength = 6 },
                new ReportItemMeta() { ItemKey = "ReportDate", MaxTextLength = -1 },
                new ReportItemMeta() { ItemKey = "PLD", MaxTextLength = 20 },
            ];
            return keys;
        }

        /// <summary>
        /// This layout defines no summary items, so the list is always empty.
        /// </summary>
        public List<ReportItemMeta> GetReportItemSummaryKeys()
        {
            List<ReportItemMeta> keys = [];
            return keys;
        }

        /// <summary>
        /// Produces no items for any config or path; always returns an empty dictionary.
        /// </summary>
        public Dictionary<string, string> GenerateReportItems(ModuleConfigBase moduleConfig, string resultPath)
        {
            return [];
        }

        /// <summary>
        /// Has no effect on the collection for any table name.
        /// </summary>
        public void RefreshReportItemSummary(ObservableCollection<ReportContentItem> reportContentItems, ReportContentItemTableNames param)
        {
            return;
        }

        private void ComposeHeader(IContainer container)
        {
            container.Column(column =>
            {
                // The negative top padding pulls the title above the header's own top padding of
                // 10.
                column.Item().AlignCenter().PaddingTop(-5)
                .Text(text =>
                {
                    text.Span("ASL专用后处理结果").Bold().LetterSpacing(.2f).WordSpacing(.2f).FontSize(20).FontFamily("Source Han Sans");
                });
            });
        }
        private void ComposeFirstPageContent(IContainer container)
        {
            container.Column(column =>
            {
                // Fixed 10-point spacer between the header and the ID row.
                column.Item().Height(10);
                //ID
                column.Item().Row(row =>
                    row.RelativeItem(2).TextValue("ID号：", _reportContent.ReportContentItems["PatientID"].Value, 2, 13.5f));

                column.Item().PaddingVertical(4).PaddingTop(4).LineHorizontal(1);

                //姓名、性别、出生日期
                column.Item().Row(row =>
                {
                    // The relative widths 1.24, 0.76 and 1 share the row's width in that ratio.
                    row.RelativeItem(1.24f).TextValue("姓名：", _reportContent.ReportContentItems["PatientName"].Value, 1, 13.5f);
                    row.RelativeItem(0.76f).TextValue("性别：", _reportContent.ReportContentItems["PatientSex"].Value, 2, 13.5f);
                    row.RelativeItem(1).TextValue("出生日期：", _reportContent.ReportContentItems["PatientBirthDate"].Value, 2, 13.5f);
                });

                //设备名称、检查时间
                column.Item().PaddingVertical(4).Row(
                    row =>
                    {
                        row.RelativeItem(2).TextValue("设备名称：", _reportContent.ReportContentItems["ManufacturerModelName"].Value, 2, 13.5f);
                        row.RelativeItem(1).TextValue("检查时间：", _reportContent.ReportContentItems["StudyDate"].Value, 2, 13.5f);
                    });

                //部位
                column.Item().PaddingBottom(4).Row(row => row.RelativeItem(1).TextValue("部位：", $"[头颅,平扫][ASL, {_reportContent.ReportContentItems["ASLType"].Value}, [{_reportContent.ReportContentItems["PLD"].Value}] ms]", 2, 13.5f));

                column.Item().PaddingVertical(4).PaddingBottom(4).LineHorizontal(1);

                column.Item().PaddingVertical(5).Text("全脑灌注成像如下:").FontSize(13.5f).SemiBold().FontFamily("Source Han Sans");


                // Returning from the column lambda stops the page after the heading, so non-atlas
                // reports show no image or colour bar.
                if (!(_reportContent.ModuleConfigBase is AtlasModuleConfig atlasModuleConfig)) return;
                // Path.Combine ignores ResultPath if MosaicFilePath is rooted; the image is capped
                // at 450 by 450 points and centred.
                column.Item().PaddingTop(20).AlignCenter().MaxHeight(450).MaxWidth(450).Image(Image.FromFile(System.IO.Path.Combine(_reportContent.ResultPath, atlasModuleConfig.MosaicFilePath)));

                // The colour bar appears only when a unit is set, and it then reads Range[0] and
                // Range[1], so Range needs at least two entries. For example, Range {0, 80} with
                // Unit "x" gives end labels "0" and "80" and the title "CBF(x)".
                if (!string.IsNullOrEmpty(atlasModuleConfig.Unit))
                {
                    string leftValue = $"{atlasModuleConfig.Range[0]}";
                    string rightValue = $"{atlasModuleConfig.Range[1]}";


                    QuestPdfTemplate.ComposeOrangeGreenColorBar(column.Item(), leftValue, rightValue, $"CBF({atlasModuleConfig.Unit})", 200);
                }

            });

        }
        private IContainer ComposeSecondPageContent(IContainer container, AtlasModuleConfig atlasModuleConfig)
        {
            // With no table list the container is returned untouched, leaving the second page with
            // only its footer.
            if (atlasModuleConfig.PerfusionTables is null) return container;

            container.Column(column =>
            {
                foreach (var item in atlasModuleConfig.PerfusionTables)
                {
                    // The file path for each table comes from passing ValueJson and the item to
                    // ReplaceServerString, then combining the result under ResultPath.
                    var path = System.IO.Path.Combine(_reportContent.ResultPath, Utility.RenteniaUtility.ReplaceServerString(atlasModuleConfig.ValueJson, item));
                    // Tables whose file is absent are skipped silently instead of failing the
                    // whole document.
                    if (!System.IO.File.Exists(path)) continue;
                    // The table title is a resource looked up by "ReportItem", the item passed
                    // through TrimPrefix with "AnImage_", and "TableName".
                    QuestPdfTemplate.ComposePerfusionTable(column.Item(), Utility.RenteniaUtility.GetResourceByResourceKey("ReportItem" + Utility.RenteniaUtility.TrimPrefix(item, "AnImage_") + "TableName"), path);
                }
                // The unit note is added after the loop, so it appears even when every table file
                // was missing.
                QuestPdfTemplate.LightLabel(column.Item().AlignRight(), $"脑血流量(Cerebral Blood Flow, CBF)单位: (ml/(100g·min))", 10);
            });
            return container;
        }

    }

}
