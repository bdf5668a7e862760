/*
 * Builds a LiveCharts pie of per-region volumes for one side and switches its labels between
 * millilitre volumes and percentage shares. LoadData resets both Parameters entries and makes one
 * PieSeries per region that has a legend entry and a positive volume. It stores those series in
 * SeriesArray, then checks the first entry and runs Change. Change is also exposed as a generated
 * command; it sets Title and swaps the label and tooltip formatters on every pie series.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using System.Collections.ObjectModel;
using System.Linq;
using Rentenia.Models.Data;
using Rentenia.Utility;

namespace Rentenia.ViewModels;

public partial class RoiPieControlViewModel : ControlViewModelBase
{
    /// <summary>
    /// 百分比小于此值时不显示标签/提示，避免重叠
    /// </summary>
    private const double MinShareToShow = 0.02;
    
    [ObservableProperty] 
    private ISeries[] _seriesArray;

    /// <summary>
    /// The first entry leaves Mode at the enum default. UpdatePieLabelFormatter picks volume text
    /// only for RoiLocationDisplayMode.Volume and share text for any other mode, including
    /// RoiPercentage.
    /// </summary>
    public ObservableCollection<PerfusionParameter> Parameters { get; } =
    [
        new() { Name = RenteniaUtility.GetResourceByResourceKey("Volume") },
        new()
        {
            Name = RenteniaUtility.GetResourceByResourceKey("Percentage"),
            Mode = RoiLocationDisplayMode.RoiPercentage
        }
    ];


    /// <summary>
    /// Holds the side after ReplaceServerString; it is used in the title and as each parameter's
    /// GroupName.
    /// </summary>
    private string _regionDirection = "L";

    /// <summary>
    /// 加载数据的方法，接受一个区域数据数组、一个图例数据字典和一个可选的区域方向参数。
    /// 方法基于提供的数据更新饼图系列和参数列表的状态。
    /// </summary>
    /// <param name="regionData">区域数据数组，包含每个区域的ID和体积数据。</param>
    /// <param name="legendDictionary">图例数据字典，用于将区域ID映射到图例数据，包括名称和颜色。</param>
    /// <param name="regionDirection">区域方向，默认为"{{L}}"（左）。用于筛选和显示特定方向的数据。</param>
    /// <remarks>
    /// 该方法先重置参数列表的分组和选中状态，然后为该方向体积大于0的每个区域创建饼图系列。
    /// 最后，将新的系列数组赋值给视图模型的属性，并默认选中第一个参数。
    /// </remarks>
    public void LoadData(RegionData[] regionData, Dictionary<string, LegendData> legendDictionary,
        string regionDirection = "{{L}}")
    {
        var list = new List<ISeries>();
        _regionDirection = RenteniaUtility.ReplaceServerString(regionDirection);

        foreach (var p in Parameters)
        {
            // Both entries are unchecked so that only the first is checked once loading finishes.
            p.GroupName = _regionDirection;
            p.IsChecked = false;
        }

        foreach (var data in regionData)
        {
            // Regions with no legend entry are skipped, as the list skips them. The colour string
            // must be parseable by SKColor.Parse.
            if (!legendDictionary.TryGetValue(data.Id, out var legendData)) continue;
            var color = legendData.Color;
            // A missing side counts as 0. Zero or negative volumes are skipped, so the pie never
            // shows empty or invalid slices.
            data.Volume.TryGetValue(regionDirection, out var value);
            if (value <= 0)
            {
                continue;
            }

            // Each region gets its own single-value series, so each slice's share is its volume
            // over the sum of all series; volumes 3 and 1 give shares 0.75 and 0.25.
            ISeries series = new PieSeries<double>
            {
                Name = legendDictionary[data.Id].Name,
                Values =
                [
                    value
                ],
                Fill = new SolidColorPaint(SKColor.Parse(color)),
                DataLabelsPosition = PolarLabelsPosition.Outer,
                DataLabelsPaint = new SolidColorPaint(SKColors.White),
                DataLabelsSize = 12
            };

            list.Add(series);
        }

        // New series carry no formatters yet; the Change call below sets them for the mode of the
        // selected entry.
        SeriesArray = list.ToArray();

        Parameters[0].IsChecked = true;
        Change(Parameters[0]);
    }

    [RelayCommand]
    public void Change(PerfusionParameter parameter)
    {
        UpdateTitle(parameter);
        UpdatePieLabelFormatter(parameter.Mode);
    }

    private void UpdateTitle(PerfusionParameter parameter)
    {
        Title = $"{RenteniaUtility.GetResourceByResourceKey("Status")}{parameter.Name}{_regionDirection}";
    }

    private void UpdatePieLabelFormatter(RoiLocationDisplayMode mode)
    {
        if (SeriesArray == null) return;

        var labelFormatter = mode == RoiLocationDisplayMode.Volume
            ? (System.Func<ChartPoint, string>)FormatVolumeLabel
            : FormatShareLabel;
        var toolTipFormatter = mode == RoiLocationDisplayMode.Volume
            ? (System.Func<ChartPoint, string>)FormatVolumeTooltip
            : FormatShareTooltip;

        foreach (var series in SeriesArray)
        {
            if (series is not PieSeries<double> pie) continue;
            pie.DataLabelsFormatter = labelFormatter;
            pie.ToolTipLabelFormatter = toolTipFormatter;
        }
    }

    /// <summary>
    /// 体积标签：占比>2% 显示体积，≤2% 不显示标签，避免重叠
    /// </summary>
    private static string FormatVolumeLabel(ChartPoint p)
    {
        // A share of 0.015 is not above 0.02 and gives an empty label, while a share of 0.3 shows
        // the volume to two decimals. A null StackedValue compares false and also gives an empty
        // label.
        return p.StackedValue?.Share > MinShareToShow
            ? $"{p.Coordinate.PrimaryValue:F2}ml"
            : "";
    }

    /// <summary>
    /// 百分比标签：占比>2% 显示百分比，≤2% 不显示标签，避免重叠
    /// </summary>
    private static string FormatShareLabel(ChartPoint p)
    {
        // P2 renders a share of 0.1234 as 12.34 percent, in the current culture's format.
        return p.StackedValue?.Share > MinShareToShow
            ? $"{p.StackedValue?.Share:P2}"
            : "";
    }

    private static string FormatVolumeTooltip(ChartPoint p)
    {
        // Tooltips skip the 2% threshold, so hovering a small slice still shows its value; only
        // non-positive values give empty text.
        return p.Coordinate.PrimaryValue > 0
            ? $"{p.Coordinate.PrimaryValue:F2}ml"
            : "";
    }

    private static string FormatShareTooltip(ChartPoint p)
    {
        return p.StackedValue?.Share > 0
            ? $"{p.StackedValue?.Share:P2}"
            : string.Empty;
    }
}

public partial class PerfusionParameter : ObservableObject
{
    [ObservableProperty] 
    private bool _isChecked;

    [ObservableProperty] 
    private string _name = string.Empty;

    [ObservableProperty] 
    private string _groupName = string.Empty;

    [ObservableProperty] 
    private RoiLocationDisplayMode _mode;
}
