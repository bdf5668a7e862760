using System.Windows;

namespace Rentenia.Views.AttachedProperties;

/// <summary>
/// Class that integrates attached properties for getting String as arguments.
/// </summary>
public class StringItemProperties : DependencyObject
{
    public static readonly DependencyProperty ItemNameProperty = DependencyProperty.RegisterAttached("ItemName", typeof(string), typeof(StringItemProperties), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Attached properties of ItemName
    /// </summary>
    public static string GetItemName(UIElement target)
    {
        // The cast holds because the property is registered as string. Unset elements return an
        // empty string, not null.
        return (string)target.GetValue(ItemNameProperty);
    }

    /// <summary>
    /// Attached properties of ItemName
    /// </summary>
    public static void SetItemName(UIElement target, string value)
    {
        // The accessor name must match the registered name "ItemName". AffectsRender repaints the
        // element when the name changes.
        target.SetValue(ItemNameProperty, value);
    }
}
