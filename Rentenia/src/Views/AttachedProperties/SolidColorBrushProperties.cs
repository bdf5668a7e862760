using System.Windows;
using System.Windows.Media;

namespace Rentenia.Views.AttachedProperties;

/// <summary>
/// Class that integrates attached properties for getting solid color brushes as arguments
/// </summary>
public class SolidColorBrushProperties : DependencyObject
{
    /// <summary>
    /// Property setter for the default color brush 1. A color brush has color and opacity amount values.
    /// </summary>
    public static readonly DependencyProperty SolidColorBrush1Property = DependencyProperty.RegisterAttached("SolidColorBrush1", typeof(SolidColorBrush), typeof(SolidColorBrushProperties), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Transparent), FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Property setter for the default color brush 2. A color brush has color and opacity amount values.
    /// </summary>
    public static readonly DependencyProperty SolidColorBrush2Property = DependencyProperty.RegisterAttached("SolidColorBrush2", typeof(SolidColorBrush), typeof(SolidColorBrushProperties), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Transparent), FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Property setter for the default color brush 3. A color brush has color and opacity amount values.
    /// </summary>
    public static readonly DependencyProperty SolidColorBrush3Property = DependencyProperty.RegisterAttached("SolidColorBrush3", typeof(SolidColorBrush), typeof(SolidColorBrushProperties), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Transparent), FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Attached propert of color brush 1. A color brush has color and opacity amount values.
    /// </summary>
    public static SolidColorBrush GetSolidColorBrush1(UIElement target)
    {
        // The property is registered as SolidColorBrush, so this cast holds. An element that never
        // set it gets the transparent default brush.
        return (SolidColorBrush)target.GetValue(SolidColorBrush1Property);
    }

    /// <summary>
    /// Attached propert of color brush 1. A color brush has color and opacity amount values.
    /// </summary>
    public static void SetSolidColorBrush1(UIElement target, SolidColorBrush value)
    {
        // XAML resolves the attached property from the Get/Set prefix plus the registered name
        // "SolidColorBrush1"; renaming either side breaks it. AffectsRender repaints the target on
        // change.
        target.SetValue(SolidColorBrush1Property, value);
    }

    /// <summary>
    /// Attached propert of color brush 2. A color brush has color and opacity amount values.
    /// </summary>
    public static SolidColorBrush GetSolidColorBrush2(UIElement target)
    {
        // Unset elements get the transparent default, so nothing visible is drawn.
        return (SolidColorBrush)target.GetValue(SolidColorBrush2Property);
    }

    /// <summary>
    /// Attached propert of color brush 2. A color brush has color and opacity amount values.
    /// </summary>
    public static void SetSolidColorBrush2(UIElement target, SolidColorBrush value)
    {
        // The accessor name must match the registered name "SolidColorBrush2" for XAML to use it.
        target.SetValue(SolidColorBrush2Property, value);
    }

    /// <summary>
    /// Attached propert of color brush 3. A color brush has color and opacity amount values.
    /// </summary>
    public static SolidColorBrush GetSolidColorBrush3(UIElement target)
    {
        // Unset elements get the transparent default, so nothing visible is drawn.
        return (SolidColorBrush)target.GetValue(SolidColorBrush3Property);
    }

    /// <summary>
    /// Attached propert of color brush 3. A color brush has color and opacity amount values.
    /// </summary>
    public static void SetSolidColorBrush3(UIElement target, SolidColorBrush value)
    {
        // The accessor name must match the registered name "SolidColorBrush3" for XAML to use it.
        target.SetValue(SolidColorBrush3Property, value);
    }
}
