/*
 * Provides an attached ShadowColor property that gives a TextBlock a tight, unblurred-offset drop
 * shadow in that color, which acts as an outline; other elements accept the value but get no
 * effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Rentenia.Views.AttachedProperties;

public class EffectHelper
{
    /// <summary>
    /// The callback runs only when the value changes, so leaving the default Black creates no
    /// effect.
    /// </summary>
    public static readonly DependencyProperty ShadowColorProperty =
        DependencyProperty.RegisterAttached(
            "ShadowColor",
            typeof(Color),
            typeof(EffectHelper),
            new PropertyMetadata(Colors.Black, OnShadowColorChanged));

    public static void SetShadowColor(DependencyObject element, Color value)
    {
        element.SetValue(ShadowColorProperty, value);
    }

    public static Color GetShadowColor(DependencyObject element)
    {
        return (Color)element.GetValue(ShadowColorProperty);
    }

    private static void OnShadowColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock textBlock) return;

        // An existing DropShadowEffect is reused so that only its color changes; any other effect
        // on the TextBlock is replaced.
        if (textBlock.Effect is not DropShadowEffect dropShadowEffect)
        {
            dropShadowEffect = new DropShadowEffect()
            {
                BlurRadius = 1, // Increase for better visibility
                ShadowDepth = 0, // No offset, behind text
                Opacity = 1 // Adjust transparency
            };
            textBlock.Effect = dropShadowEffect;
        }

        dropShadowEffect.Color = (Color)e.NewValue;
    }
}
