// Stand-in for the package MaterialDesignThemes (MaterialDesignThemes.Wpf), written for this project.
using System.Windows;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// Attached hint settings for text inputs.
/// </summary>
public static class HintAssist
{
    /// <summary>
    /// Scale of the hint once it floats above the input (1.0 = full size).
    /// </summary>
    public static readonly DependencyProperty FloatingScaleProperty = DependencyProperty.RegisterAttached(
        "FloatingScale", typeof(double), typeof(HintAssist),
        new PropertyMetadata(1.0));

    public static double GetFloatingScale(DependencyObject element) => (double)element.GetValue(FloatingScaleProperty);

    public static void SetFloatingScale(DependencyObject element, double value) => element.SetValue(FloatingScaleProperty, value);
}
