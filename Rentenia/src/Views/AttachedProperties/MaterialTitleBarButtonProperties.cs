using System.Windows;
using MaterialDesignThemes.Wpf;

namespace Rentenia.Views.AttachedProperties;

/// <summary>
/// Class that integrates attached properties for title bar buttons as arguments
/// </summary>
public class MaterialTitleBarButtonProperties : DependencyObject
{
    /// <summary>
    /// Property Setter for the PackIconKind shown if the icon switch is true.
    /// </summary>
    public static readonly DependencyProperty TrueIconKindProperty = DependencyProperty.RegisterAttached("TrueIconKind", typeof(PackIconKind), typeof(MaterialTitleBarButtonProperties), new FrameworkPropertyMetadata(PackIconKind.Circle, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Property Setter for the PackIconKind shown if the icon switch is false.
    /// </summary>
    public static readonly DependencyProperty FalseIconKindProperty = DependencyProperty.RegisterAttached("FalseIconKind", typeof(PackIconKind), typeof(MaterialTitleBarButtonProperties), new FrameworkPropertyMetadata(PackIconKind.Circle, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Property Setter for the IconSwitch which is set to either true or false.
    /// </summary>
    public static readonly DependencyProperty IconSwitchProperty = DependencyProperty.RegisterAttached("IconSwitch", typeof(bool), typeof(MaterialTitleBarButtonProperties), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Property Setter for the IsCloseButton which sets if the current button is an closing (x) button.
    /// </summary>
    public static readonly DependencyProperty IsCloseButtonProperty = DependencyProperty.RegisterAttached("IsCloseButton", typeof(bool), typeof(MaterialTitleBarButtonProperties), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Property Getter for the PackIconKind shown if the icon switch is true.
    /// </summary>
    public static PackIconKind GetTrueIconKind(UIElement target)
    {
        // Both icon kinds default to Circle, so a button with neither set shows a circle whatever
        // the switch says.
        return (PackIconKind)target.GetValue(TrueIconKindProperty);
    }

    /// <summary>
    /// Property Setter for the PackIconKind shown if the icon switch is true.
    /// </summary>
    public static void SetTrueIconKind(UIElement target, PackIconKind value)
    {
        // The accessor name must match the registered name "TrueIconKind" for XAML to resolve it.
        target.SetValue(TrueIconKindProperty, value);
    }

    /// <summary>
    /// Property Getter for the PackIconKind shown if the icon switch is false.
    /// </summary>
    public static PackIconKind GetFalseIconKind(UIElement target)
    {
        // Unset, this is Circle, the same as the true icon.
        return (PackIconKind)target.GetValue(FalseIconKindProperty);
    }

    /// <summary>
    /// Property Setter for the PackIconKind shown if the icon switch is false.
    /// </summary>
    public static void SetFalseIconKind(UIElement target, PackIconKind value)
    {
        // The accessor name must match the registered name "FalseIconKind" for XAML to resolve it.
        target.SetValue(FalseIconKindProperty, value);
    }

    /// <summary>
    /// Property Getter for the IconSwitch which is set to either true or false.
    /// </summary>
    public static bool GetIconSwitch(UIElement target)
    {
        // Defaults to true, so the true icon applies until the switch is set to false.
        return (bool)target.GetValue(IconSwitchProperty);
    }

    /// <summary>
    /// Property Setter for the IconSwitch which is set to either true or false.
    /// </summary>
    public static void SetIconSwitch(UIElement target, bool value)
    {
        // AffectsRender repaints the button when the switch flips.
        target.SetValue(IconSwitchProperty, value);
    }

    /// <summary>
    /// Property Getter for the IsCloseButton which sets if the current button is an closing (x) button.
    /// </summary>
    public static bool GetIsCloseButton(UIElement target)
    {
        // Defaults to false, so a button is treated as a close button only when this is set
        // explicitly.
        return (bool)target.GetValue(IsCloseButtonProperty);
    }

    /// <summary>
    /// Property Setter for the IsCloseButton which sets if the current button is an closing (x) button.
    /// </summary>
    public static void SetIsCloseButton(UIElement target, bool value)
    {
        // The accessor name must match the registered name "IsCloseButton" for XAML to resolve it.
        target.SetValue(IsCloseButtonProperty, value);
    }
}
