// Stand-in for the package LiveChartsCore.SkiaSharpView.WPF, written for this project.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveChartsCore.SkiaSharpView.Painting;

namespace LiveChartsCore.SkiaSharpView.WPF;

/// <summary>
/// Draws the values of its visible <see cref="PieSeries{TModel}"/> of double as pie slices,
/// clockwise from the top, each slice filled with its series' solid colour (grey otherwise).
/// </summary>
public class PieChart : Control
{
    /// <summary>
    /// Only setting a new Series value repaints here; adding to the collection or changing its
    /// values does not, whereas the library's chart follows such changes.
    /// </summary>
    public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
        nameof(Series), typeof(IEnumerable<ISeries>), typeof(PieChart),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    private static readonly Pen SlicePen = CreateSlicePen();

    public IEnumerable<ISeries>? Series
    {
        get => (IEnumerable<ISeries>?)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // Only visible PieSeries<double> with positive values become slices in this stub; the
        // library's chart also draws pie series of other model types.
        var slices = (Series ?? [])
            .OfType<PieSeries<double>>()
            .Where(s => s.IsVisible && s.Values is not null)
            .SelectMany(s => s.Values!.Where(v => v > 0).Select(v => (Value: v, Brush: ToBrush(s.Fill))))
            .ToList();
        var total = slices.Sum(s => s.Value);
        var radius = Math.Min(ActualWidth, ActualHeight) / 2;
        if (total <= 0 || radius <= 0) return;

        var centre = new Point(ActualWidth / 2, ActualHeight / 2);
        var start = 0.0;
        foreach (var (value, brush) in slices)
        {
            var sweep = value / total * 360;
            drawingContext.DrawGeometry(brush, SlicePen, sweep >= 360
                ? new EllipseGeometry(centre, radius, radius)
                : Slice(centre, radius, start, sweep));
            start += sweep;
        }
    }

    /// <summary>
    /// A wedge from <paramref name="startDegrees"/> (0 = top) clockwise over <paramref name="sweepDegrees"/>.
    /// </summary>
    private static Geometry Slice(Point centre, double radius, double startDegrees, double sweepDegrees)
    {
        Point OnCircle(double degrees)
        {
            var radians = (degrees - 90) * Math.PI / 180;
            return new Point(centre.X + radius * Math.Cos(radians), centre.Y + radius * Math.Sin(radians));
        }

        var arc = new ArcSegment(OnCircle(startDegrees + sweepDegrees), new Size(radius, radius), 0,
            sweepDegrees > 180, SweepDirection.Clockwise, true);
        var figure = new PathFigure(centre, [new LineSegment(OnCircle(startDegrees), true), arc], true);
        return new PathGeometry([figure]);
    }

    private static Brush ToBrush(LiveChartsCore.Painting.Paint? paint)
    {
        if (paint is not SolidColorPaint solid) return Brushes.Gray;
        var c = solid.Color;
        var brush = new SolidColorBrush(Color.FromArgb(c.Alpha, c.Red, c.Green, c.Blue));
        brush.Freeze();
        return brush;
    }

    private static Pen CreateSlicePen()
    {
        var pen = new Pen(Brushes.White, 1);
        pen.Freeze();
        return pen;
    }
}
