/*
 * Extension helpers that lay out report sections in QuestPDF: label/value rows, a rotated colour
 * bar with min, unit and max captions, a perfusion table read from one JSON file, an ASPECTS
 * scoring table built from three JSON files, and a summary table driven by report content items.
 * The static constructor resolves the logger and loads the bar image once, and every helper reuses
 * them. ComposeAspectsTable depends on GetDeductScoreRegion, which turns a ROI summary file into
 * one map per target group, from deducted region name to weight. Several helpers replace the
 * incoming container with a default-text-style wrapper and return that wrapper.
 */
using System.Text.Json;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Rentenia.Models.Report
{
    public static class QuestPdfTemplate
    {
        /// <summary>
        /// Shared header fill for all three tables; it is also the font colour of the anterior
        /// criteria line under the ASPECTS table.
        /// </summary>
        private static readonly Color TableHeaderBackground = new(4284131753u);
        /// <summary>
        /// Indexed by the Colors values from the perfusion JSON, so each of those must be 0, 1 or
        /// 2. The ASPECTS table uses only index 0 for normal names and index 2 for deducted names.
        /// </summary>
        private static readonly Color[] TableFontColors = [Colors.Black, new Color(4292070144u), new Color(4294925901u)];

        /// <summary>
        /// Assigned once in the static constructor. If loading fails it holds a 1x1 placeholder, so
        /// the colour bar still renders.
        /// </summary>
        private static readonly Image OrangeGreenColorBar;
        private static readonly ILogger Logger;
        /// <summary>
        /// Index 0 is read as the CBF group and index 1 as the ADC group, both in
        /// GetDeductScoreRegion and in the ASPECTS table's column order.
        /// </summary>
        private static readonly string[] TargetGroupIds = ["CBF-IC", "ADC-IC"];

        /// <summary>
        /// Runs on first use of the class. An exception from logger resolution is not caught and
        /// would surface as a TypeInitializationException.
        /// </summary>
        static QuestPdfTemplate()
        {
            // Logger must be assigned before the image load below, because LoadImageFromUri's
            // catch block logs through it.
            Logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger>(ServiceProviderFactory.ServiceProvider);
            OrangeGreenColorBar = LoadImageFromUri("pack://application:,,,/Rentenia;Component/Resources/Images/orange-green.png");
        }

        /// <summary>
        /// Never throws for a missing or unloadable resource. The error is logged and a 1x1
        /// placeholder image is returned, so callers can lay it out unconditionally.
        /// </summary>
        public static Image LoadImageFromUri(string uri)
        {
            try
            {
                // The throw-expression turns a null stream into an exception, so "resource not
                // found" takes the same logged placeholder path as any other failure.
                return Image.FromStream(GetResourceStream(uri) ?? throw new NullReferenceException());
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Cannot load image from " + uri);
                return Image.FromBinaryData(Placeholders.Image(1, 1));
            }
        }

        /// <summary>
        /// Kept apart so that, without WPF (no pack scheme, no PresentationFramework), the failure
        /// happens inside LoadImageFromUri's try.
        /// </summary>
        private static Stream? GetResourceStream(string uri) =>
            System.Windows.Application.GetResourceStream(new Uri(uri, UriKind.Absolute))?.Stream;

        /// <summary>
        /// Places the label at its natural width and gives the value the rest of the row, clamped
        /// to `line` lines with "..." appended. It returns the container it was given, not the
        /// inner column.
        /// </summary>
        public static IContainer TextValue(this IContainer container, string text, string value, int line = 2, float textFontSize = 13.5f)
        {
            string txt = text;
            // A three-character label is rebuilt: the first character is left-aligned in an 8-wide
            // field, then the second character, then a full-width colon, and the third character
            // is dropped. For example "ABC" becomes "A", seven spaces, "B", "：". Other lengths
            // pass through unchanged.
            if (text?.Length == 3) { txt = $"{text[0],-8}{text[1]}："; }
            container.Column(col => col.Item().Row(item =>
                   {
                       item.AutoItem().Text(txt).FontSize(textFontSize).FontColor(Color.FromRGB(51, 51, 51)).SemiBold().FontFamily("Source Han Sans");
                       item.RelativeItem(1f).PaddingRight(2f).Text(value).ClampLines(line, "...").FontSize(textFontSize).FontColor(Color.FromRGB(51, 51, 51)).NormalWeight().FontFamily("Source Han Sans");
                   }
            ));
            return container;
        }

        /// <summary>
        /// Same two-part row as TextValue, but without the three-character reformatting, with a
        /// normal-weight label and a smaller default size.
        /// </summary>
        public static IContainer TextValueHeader(this IContainer container, string text, string value, int line = 2, float textFontSize = 10f)
        {
            container.Column(col => col.Item().Row(item =>
                   {
                       item.AutoItem().Text(text).FontSize(textFontSize).FontColor(Color.FromRGB(51, 51, 51)).NormalWeight().FontFamily("Source Han Sans");
                       item.RelativeItem(1f).PaddingRight(2f).Text(value).ClampLines(line, "...").FontSize(textFontSize).FontColor(Color.FromRGB(51, 51, 51)).NormalWeight().FontFamily("Source Han Sans");
                   }
            ));
            return container;
        }

        /// <summary>
        /// Stacks the bar image, rotated right and capped at 200 high, above a caption row. In that
        /// row, min is right-aligned in the left flexible column, unit is centred in a fixed column
        /// of `width`, and max is left-aligned in the right flexible column.
        /// </summary>
        public static IContainer ComposeOrangeGreenColorBar(this IContainer container, string min, string max, string unit, float width = 200)
        {
            container.Column(column =>
            {
                column.Item().PaddingTop(10).RotateRight().AlignMiddle().MaxHeight(200).Image(OrangeGreenColorBar);
                column.Item().Row(row =>
                {
                    row.RelativeItem(1f).AlignRight().Text(min).SemiBold().FontSize(10).FontFamily("Source Han Sans");
                    row.ConstantItem(width).AlignCenter().Text(unit).SemiBold().FontSize(10).FontFamily("Source Han Sans");
                    row.RelativeItem(1f).AlignLeft().Text(max).SemiBold().FontSize(10).FontFamily("Source Han Sans");
                });
            });
            return container;
        }

        /// <summary>
        /// Semi-bold variant of Label. Both return void, so each must be the last call on its
        /// container.
        /// </summary>
        public static void LightLabel(this IContainer container, string text, float fontSize = 10f)
        {
            container.Text(text).FontSize(fontSize).FontColor(Color.FromRGB(51, 51, 51)).SemiBold().FontFamily("Source Han Sans");
        }

        public static void Label(this IContainer container, string text, float fontSize = 10f)
        {
            container.Text(text).FontSize(fontSize).FontColor(Color.FromRGB(51, 51, 51)).NormalWeight().FontFamily("Source Han Sans");
        }

        /// <summary>
        /// Reads and deserializes the JSON synchronously, with no error handling, so a missing or
        /// unreadable file throws out of this method. Each region needs at least seven Values and
        /// seven Colors entries.
        /// </summary>
        public static IContainer ComposePerfusionTable(this IContainer container, string title, string jsonPath)
        {
            PerfusionDataJson dataJson = JsonSerializer.Deserialize<PerfusionDataJson>(File.ReadAllText(jsonPath), UtilityExtensions.JsonSerializerOptions);
            // The styled wrapper replaces the parameter, so both the layout below and the returned
            // container refer to it.
            container = container.DefaultTextStyle(x => x.FontFamily("Source Han Sans"));

            container.PaddingVertical(2).Column(col =>
            {
                col.Item().PaddingVertical(5f).Text(title).FontSize(13.5f).SemiBold().FontFamily("Source Han Sans");
                // There are eight columns. The first header row uses 1 + 2 + 2 + 2 + 1 cells, with
                // the outer two spanning both header rows.
                col.Item().PaddingVertical(5f).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1.8f);
                        columns.RelativeColumn(1f);
                        columns.RelativeColumn(1f);
                        columns.RelativeColumn(1.5f);
                        columns.RelativeColumn(1.5f);
                        columns.RelativeColumn(1f);
                        columns.RelativeColumn(1f);
                        columns.RelativeColumn(1f);
                    });

                    IContainer CellStyle(IContainer e) => e.Border(1).Padding(3);
                    table.Cell().RowSpan(2).Background(TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("区域").FontColor(Colors.White).FontSize(10);
                    table.Cell().ColumnSpan(2).Background(TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("绝对值").FontColor(Colors.White).FontSize(10);
                    table.Cell().ColumnSpan(2).Background(TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("参考范围").FontColor(Colors.White).FontSize(10);
                    table.Cell().ColumnSpan(2).Background(TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("相对大脑").FontColor(Colors.White).FontSize(10);
                    table.Cell().RowSpan(2).Background(TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("左右差异").FontColor(Colors.White).FontSize(10);

                    // The second header row fills only columns 2 to 7, because columns 1 and 8 are
                    // still taken by the row spans above. That leaves three right/left pairs.
                    for (int i = 0; i < 3; i++)
                    {
                        table.Cell().Background(TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("右侧").FontColor(Colors.White).FontSize(10);
                        table.Cell().Background(TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("左侧").FontColor(Colors.White).FontSize(10);
                    }

                    // Cells are auto-placed left to right, so each region adds one full row in
                    // Regions order. Values 4 and 5 are never shown.
                    foreach (var data in dataJson.Regions)
                    {
                        table.Cell().Element(CellStyle).AlignMiddle().AlignCenter().Text(data.DisplayName).FontSize(10);
                        // Odd indices go under the right-side headings and even indices under the
                        // left, matching the header order. Each value's colour comes from the same
                        // index in Colors.
                        table.Cell().Element(CellStyle).AlignMiddle().AlignCenter().Text($"{data.Values[1]:F2}").FontSize(10).FontColor(TableFontColors[data.Colors[1]]);
                        table.Cell().Element(CellStyle).AlignMiddle().AlignCenter().Text($"{data.Values[0]:F2}").FontSize(10).FontColor(TableFontColors[data.Colors[0]]);
                        // Reference ranges are plain strings shown in the default colour; a null
                        // becomes an empty cell.
                        table.Cell().Element(CellStyle).AlignMiddle().AlignCenter().Text(data.ReferenceValue[1] ?? "").FontSize(10).FontColor(TableFontColors[0]);
                        table.Cell().Element(CellStyle).AlignMiddle().AlignCenter().Text(data.ReferenceValue[0] ?? "").FontSize(10).FontColor(TableFontColors[0]);
                        table.Cell().Element(CellStyle).AlignMiddle().AlignCenter().Text($"{data.Values[3]:F2}").FontSize(10).FontColor(TableFontColors[data.Colors[3]]);
                        table.Cell().Element(CellStyle).AlignMiddle().AlignCenter().Text($"{data.Values[2]:F2}").FontSize(10).FontColor(TableFontColors[data.Colors[2]]);
                        table.Cell().Element(CellStyle).AlignMiddle().AlignCenter().Text($"{data.Values[6]:F2}").FontSize(10).FontColor(TableFontColors[data.Colors[6]]);
                    }
                });
            });
            return container;
        }

        /// <summary>
        /// jsonPaths must hold at least three paths: [0] anterior left, [1] anterior right, [2]
        /// posterior. A missing file or a hidden summary yields empty maps, which means a score of
        /// 10 and no highlighted names for that side.
        /// </summary>
        public static IContainer ComposeAspectsTable(this IContainer container, string title, string[] jsonPaths)
        {
            string[] anteriorCirculationAspects = ["尾状核", "内囊", "豆状核", "脑岛", "M1", "M2", "M3", "M4", "M5", "M6"];
            string[] posteriorCirculationAspects = ["桥脑", "中脑", "小脑_左", "小脑_右", "丘脑_左", "丘脑_右", "大脑后动脉供血区_左", "大脑后动脉供血区_右"];
            // Each result always contains both target-group keys, so the indexing below cannot
            // miss a key.
            var anteriorL = GetDeductScoreRegion(jsonPaths[0]);
            var anteriorR = GetDeductScoreRegion(jsonPaths[1]);
            var posterior = GetDeductScoreRegion(jsonPaths[2]);
            Color scoreBackground = new(4293256677u);
            Color posteriorBackground = new(4284124073u);
            container = container.DefaultTextStyle(x => x.FontFamily("Source Han Sans"));

            // PreventPageBreak keeps the title, table and criteria lines together on one page.
            container.PreventPageBreak().PaddingVertical(2).Column(col =>
            {
                col.Item().PaddingVertical(5).Row(row =>
                {
                    row.RelativeItem()
                    .Text(title)
                    .FontSize(13.5f)
                    .SemiBold()
                    .FontFamily("Source Han Sans");
                    row.RelativeItem()
                    .AlignRight()
                    .AlignBottom()
                    .Text("弥散成像ADC<620在后循环判定需谨慎，请结合临床")
                    .FontSize(10)
                    .FontFamily("Source Han Sans");
                });

                // Grid layout: row 1 holds the three group headings, row 2 the CBF/ADC
                // subheadings, row 3 the scores, and rows 4 onward the region names, placed with
                // explicit Row/Column.
                col.Item().PaddingVertical(5f).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1f);
                        columns.RelativeColumn(1f);
                        columns.RelativeColumn(1f);
                        columns.RelativeColumn(1f);
                        columns.RelativeColumn(1.16f);
                        columns.RelativeColumn(1.16f);
                    });

                    IContainer CellStyle(IContainer e) => e.Border(1).Padding(3);
                    table.Cell().ColumnSpan(2).Background(TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("前循环右侧").FontColor(Colors.White).FontSize(10);
                    table.Cell().ColumnSpan(2).Background(TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("前循环左侧").FontColor(Colors.White).FontSize(10);
                    table.Cell().ColumnSpan(2).Background(posteriorBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("后循环").FontColor(Colors.White).FontSize(10);

                    for (int i = 0; i < 3; i++)
                    {
                        table.Cell().Background(i == 2 ? posteriorBackground : TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("CBF评分").FontColor(Colors.White).FontSize(10);
                        table.Cell().Background(i == 2 ? posteriorBackground : TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("ADC评分").FontColor(Colors.White).FontSize(10);
                    }

                    // Scores are 10 minus the summed weights of the deducted regions. For example,
                    // a right CBF map of {"M2_右": 1, "脑岛_右": 1} shows 8. There is no lower bound,
                    // so weights summing above 10 give a negative number.
                    table.Cell().Background(scoreBackground).Element(container =>
                    {
                        container.Element(CellStyle).AlignMiddle().AlignCenter().Text($"{10 - anteriorR[TargetGroupIds[0]].Values.Sum()}").Bold().FontSize(10);
                    });
                    table.Cell().Background(scoreBackground).Element(container =>
                    {
                        container.Element(CellStyle).AlignMiddle().AlignCenter().Text($"{10 - anteriorR[TargetGroupIds[1]].Values.Sum()}").Bold().FontSize(10);
                    });
                    table.Cell().Background(scoreBackground).Element(container =>
                    {
                        container.Element(CellStyle).AlignMiddle().AlignCenter().Text($"{10 - anteriorL[TargetGroupIds[0]].Values.Sum()}").Bold().FontSize(10);
                    });
                    table.Cell().Background(scoreBackground).Element(container =>
                    {
                        container.Element(CellStyle).AlignMiddle().AlignCenter().Text($"{10 - anteriorL[TargetGroupIds[1]].Values.Sum()}").Bold().FontSize(10);
                    });
                    table.Cell().Background(scoreBackground).Element(container =>
                    {
                        container.Element(CellStyle).AlignMiddle().AlignCenter().Text($"{10 - posterior[TargetGroupIds[0]].Values.Sum()}").Bold().FontSize(10);
                    });
                    table.Cell().Background(scoreBackground).Element(container =>
                    {
                        container.Element(CellStyle).AlignMiddle().AlignCenter().Text($"{10 - posterior[TargetGroupIds[1]].Values.Sum()}").Bold().FontSize(10);
                    });

                    // Row is declared as uint to match the explicit Row() placement. Anterior
                    // names fill rows 4 to 13 in columns 1 to 4.
                    uint startRow = 4;
                    foreach (string name in anteriorCirculationAspects)
                    {
                        // Anterior names are stored bare, so the side suffix is appended before
                        // lookup. Any deducted key for that name and side switches the text to
                        // TableFontColors[2].
                        bool flagCBFLeft = anteriorL[TargetGroupIds[0]].Keys.Contains(name + "_左");
                        bool flagADCLeft = anteriorL[TargetGroupIds[1]].Keys.Contains(name + "_左");
                        bool flagCBFRight = anteriorR[TargetGroupIds[0]].Keys.Contains(name + "_右");
                        bool flagADCRight = anteriorR[TargetGroupIds[1]].Keys.Contains(name + "_右");

                        table.Cell().Row(startRow).Column(1).Element(CellStyle).AlignMiddle().AlignCenter().Text(name).FontColor(flagCBFRight ? TableFontColors[2] : TableFontColors[0]).FontSize(10);
                        table.Cell().Row(startRow).Column(2).Element(CellStyle).AlignMiddle().AlignCenter().Text(name).FontColor(flagADCRight ? TableFontColors[2] : TableFontColors[0]).FontSize(10);
                        table.Cell().Row(startRow).Column(3).Element(CellStyle).AlignMiddle().AlignCenter().Text(name).FontColor(flagCBFLeft ? TableFontColors[2] : TableFontColors[0]).FontSize(10);
                        table.Cell().Row(startRow).Column(4).Element(CellStyle).AlignMiddle().AlignCenter().Text(name).FontColor(flagADCLeft ? TableFontColors[2] : TableFontColors[0]).FontSize(10);
                        startRow++;
                    }
                    // The row is reset so posterior names fill rows 4 to 11 in columns 5 and 6,
                    // beside the anterior rows. These names already carry their suffixes and are
                    // looked up as they are.
                    startRow = 4;
                    foreach (string name in posteriorCirculationAspects)
                    {
                        bool flagCBF = posterior[TargetGroupIds[0]].Keys.Contains(name);
                        bool flagADC = posterior[TargetGroupIds[1]].Keys.Contains(name);
                        table.Cell().Row(startRow).Column(5).Element(CellStyle).AlignMiddle().AlignCenter().Text(name).FontColor(flagCBF ? TableFontColors[2] : TableFontColors[0]).FontSize(10);
                        table.Cell().Row(startRow).Column(6).Element(CellStyle).AlignMiddle().AlignCenter().Text(name).FontColor(flagADC ? TableFontColors[2] : TableFontColors[0]).FontSize(10);
                        startRow++;
                    }
                    // Pads columns 5 and 6 with empty bordered cells for the rows the shorter
                    // posterior list leaves open: 10 − 8 = 2, so rows 12 and 13. If the posterior
                    // list were longer, this loop would not run.
                    for (int i = 0; i < anteriorCirculationAspects.Length - posteriorCirculationAspects.Length; i++)
                    {
                        table.Cell().Row(startRow).Column(5).Element(CellStyle).AlignMiddle().AlignCenter().Text("");
                        table.Cell().Row(startRow).Column(6).Element(CellStyle).AlignMiddle().AlignCenter().Text("");
                        startRow++;
                    }
                });

                col.Item().AlignRight().Text("前循环评分标准:CBF<10或ADC<620；尾状核、内囊、豆状核、脑岛区域扣1分；M1-M6区域体积大于等于该区域1/3扣1分。").FontColor(TableHeaderBackground).FontSize(10);
                col.Item().AlignRight().Text("后循环评分标准:CBF<10或ADC<620；中脑和桥脑区域扣2分；大脑后动脉供血区、小脑、丘脑区域扣1分。").FontColor(posteriorBackground).FontSize(10);
            });
            return container;
        }

        /// <summary>
        /// Needs "Summary" and "Doctor" entries in reportContentItems, which are indexed directly
        /// and throw KeyNotFoundException when absent. Table rows appear only when a "TableName"
        /// entry exists and is a ReportContentItemOption.
        /// </summary>
        public static IContainer ComposeSummaryTable(this IContainer container, string title, Dictionary<string, ReportContentItem> reportContentItems)
        {
            container = container.DefaultTextStyle(x => x.FontFamily("Source Han Sans"));
            container.PreventPageBreak().PaddingVertical(2).Column(col =>
            {
                col.Item().PaddingVertical(5).Text(title).FontSize(13.5f).SemiBold().FontFamily("Source Han Sans");
                col.Item().PaddingVertical(5).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(0.6f);
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                    });

                    IContainer CellStyle(IContainer e) => e.Border(1).Padding(3);
                    // The first header cell is left blank above the row-name column.
                    table.Cell().Background(TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("");
                    table.Cell().Background(TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("CBF较标准值减低").FontColor(Colors.White).FontSize(10);
                    table.Cell().Background(TableHeaderBackground).Element(CellStyle).AlignMiddle().AlignCenter().Text("CBF较对侧减低").FontColor(Colors.White).FontSize(10);
                    if (reportContentItems.TryGetValue("TableName", out ReportContentItem? value))
                    {
                        if (value is ReportContentItemOption itemTableName)
                        {
                            // Only checked options add a row. Each option's Value prefixes the two
                            // keys read next: an option with Value "X" requires "XAbs" and
                            // "XLrDiff" to exist.
                            foreach (var tableName in itemTableName.TableNameOptions)
                            {
                                if (tableName.IsChecked)
                                {
                                    table.Cell().Element(CellStyle).AlignMiddle().AlignCenter().Text(tableName.Name).FontSize(10);
                                    table.Cell().Element(CellStyle).AlignMiddle().AlignCenter().Text(reportContentItems[tableName.Value + "Abs"].Value).FontSize(10);
                                    table.Cell().Element(CellStyle).AlignMiddle().AlignCenter().Text(reportContentItems[tableName.Value + "LrDiff"].Value).FontSize(10);
                                }
                            }
                        }
                    }
                });
                // The summary paragraph has its first line indented by 25 points and a line height
                // of 1.5.
                col.Item().Text(reportContentItems["Summary"].Value).FontSize(10).ParagraphFirstLineIndentation(25f).LineHeight(1.5f);

                col.Item().Row(row =>
                {
                    // The empty label fills two thirds of the row, pushing the doctor field into
                    // the right third. That five-character label is not reformatted by TextValue.
                    row.RelativeItem(2f).Label("");
                    row.RelativeItem(1f).TextValue("报告医生：", reportContentItems["Doctor"].Value);
                });
            });
            return container;
        }

        /// <summary>
        /// Returns a map keyed by each TargetGroupIds entry, from parsed region name to deduction
        /// weight. Both keys are always present, empty when nothing applies.
        /// </summary>
        private static Dictionary<string, Dictionary<string, int>> GetDeductScoreRegion(string jsonPath)
        {
            Dictionary<string, Dictionary<string, int>> result = new Dictionary<string, Dictionary<string, int>>
            {
                { TargetGroupIds[0], new Dictionary<string, int>() },
                { TargetGroupIds[1], new Dictionary<string, int>() }
            };

            // With no file, or when Visible is false, both maps stay empty. A null Visible counts
            // as visible.
            if (!File.Exists(jsonPath))
            {
                return result;
            }

            string jsonContent = File.ReadAllText(jsonPath);
            var roiSummary = JsonSerializer.Deserialize<RoiSummaryDataJson>(jsonContent, UtilityExtensions.JsonSerializerOptions);
            if (!roiSummary.Visible.GetValueOrDefault(true))
            {
                return result;
            }
            foreach (var groupId in TargetGroupIds)
            {
                // If the matched group's Regions is null, that group keeps its empty map.
                var group = roiSummary.Groups.FirstOrDefault((n) => n.Id == groupId);
                if (group.Regions != null)
                {
                    // Locations from all regions are merged and grouped by parsed name, so a name
                    // repeated across regions becomes a single key and ToDictionary sees no
                    // duplicates.
                    Dictionary<string, int> regionMap = group.Regions.SelectMany(n => n.Locations).GroupBy(n => n.Name.ParseServerString("ServerString##")).Where((group) =>
                    {
                        // Names starting with 'M' count only when their summed RegionPercentage
                        // exceeds a third of 100. For example, 20 + 15 = 35 is kept, while 20 + 10
                        // = 30 is dropped. Every other name is kept regardless of percentage.
                        if (group.Key.StartsWith('M'))
                        {
                            return group.Sum(x => x.RegionPercentage) > 100f / 3f;
                        }
                        return true;
                    }).ToDictionary(group => group.Key, group => group.First().Weight.GetValueOrDefault());
                    result[groupId] = regionMap;
                }
            }
            return result;
        }
    }
}
