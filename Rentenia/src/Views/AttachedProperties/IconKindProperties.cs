using System.Windows;
using MaterialDesignThemes.Wpf;

namespace Rentenia.Views.AttachedProperties;

/// <summary>
/// Class that integrates attached properties for getting PackIconKind as arguments.
/// </summary>
public class IconKindProperties : DependencyObject
{
    /// <summary>
    /// Property setter for the IconKind
    /// </summary>
    public static readonly DependencyProperty IconKindProperty = DependencyProperty.RegisterAttached("IconKind", typeof(PackIconKind), typeof(IconKindProperties), new FrameworkPropertyMetadata(PackIconKind.Circle, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Attached properties of IconKind
    /// </summary>
    public static PackIconKind GetIconKind(UIElement target)
    {
        // Returns Circle for elements that never set the property; the cast holds because it is
        // registered as PackIconKind.
        return (PackIconKind)target.GetValue(IconKindProperty);
    }

    /// <summary>
    /// Attached properties of IconKind
    /// </summary>
    public static void SetIconKind(UIElement target, PackIconKind value)
    {
        // The accessor name must match the registered name "IconKind". AffectsRender repaints the
        // element when the icon changes.
        target.SetValue(IconKindProperty, value);
    }
}
