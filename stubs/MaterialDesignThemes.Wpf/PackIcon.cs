// Stand-in for the package MaterialDesignThemes (MaterialDesignThemes.Wpf), written for this project.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// Draws the glyph of <see cref="Kind"/> in the Foreground brush, scaled to fit the control.
/// </summary>
public class PackIcon : Control
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
        new FrameworkPropertyMetadata(PackIconKind.Circle, FrameworkPropertyMetadataOptions.AffectsRender));

    // Glyphs on a 24x24 grid: the figure drawn with a 2-unit pen, and whether it is also filled.
    private static readonly Dictionary<PackIconKind, (Geometry Figure, bool Filled)> Glyphs = new()
    {
        [PackIconKind.Circle] = (Make("M12,4 A8,8 0 1 1 11.99,4 Z"), true),
        [PackIconKind.QuestionMarkCircleOutline] = (Make("M12,2 A10,10 0 1 1 11.99,2 Z M9,9 A3,3 0 1 1 12,12 L12,14 M12,16.5 L12,18"), false),
        [PackIconKind.InformationOutline] = (Make("M12,2 A10,10 0 1 1 11.99,2 Z M12,10 L12,17 M12,6.5 L12,8.5"), false),
        [PackIconKind.WarningOutline] = (Make("M12,2 L22,20 L2,20 Z M12,9 L12,14 M12,16 L12,18"), false),
        [PackIconKind.ErrorOutline] = (Make("M12,2 A10,10 0 1 1 11.99,2 Z M12,7 L12,13 M12,15.5 L12,17.5"), false),
        [PackIconKind.ArrowBarLeft] = (Make("M21,12 L7,12 M12,7 L7,12 L12,17 M3,5 L3,19"), false),
        [PackIconKind.ArrowBarRight] = (Make("M3,12 L17,12 M12,7 L17,12 L12,17 M21,5 L21,19"), false),
        [PackIconKind.WindowMinimize] = (Make("M5,19 L19,19"), false),
        [PackIconKind.WindowMaximize] = (Make("M5,5 L19,5 L19,19 L5,19 Z"), false),
        [PackIconKind.WindowRestore] = (Make("M5,9 L15,9 L15,19 L5,19 Z M9,9 L9,5 L19,5 L19,15 L15,15"), false),
        [PackIconKind.WindowClose] = (Make("M6,6 L18,18 M18,6 L6,18"), false)
    };

    static PackIcon()
    {
        WidthProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
        HeightProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
        // A new Foreground (set from code, e.g. a recoloured DatePicker icon) repaints the glyph.
        ForegroundProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(
            SystemColors.ControlTextBrush, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));
    }

    public PackIconKind Kind
    {
        get => (PackIconKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        var side = Math.Min(ActualWidth, ActualHeight);
        if (side <= 0 || !Glyphs.TryGetValue(Kind, out var glyph)) return;
        // Uniform scale from the 24x24 grid, centred in the control.
        drawingContext.PushTransform(new TranslateTransform((ActualWidth - side) / 2, (ActualHeight - side) / 2));
        drawingContext.PushTransform(new ScaleTransform(side / 24, side / 24));
        var pen = new Pen(Foreground, 2) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
        drawingContext.DrawGeometry(glyph.Filled ? Foreground : null, pen, glyph.Figure);
        drawingContext.Pop();
        drawingContext.Pop();
    }

    private static Geometry Make(string data)
    {
        var geometry = Geometry.Parse(data);
        geometry.Freeze();
        return geometry;
    }
}
