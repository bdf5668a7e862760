using System.Windows;
using System.Windows.Media;
using Rentenia.Properties;
using Rentenia.ViewModels;

namespace Rentenia.Views.Utility;

public static class ViewUtility
{
    /// <summary>
    /// The languages a string table ships for, each with the font it shows best in.
    /// </summary>
    private static readonly Dictionary<string, (string DisplayName, string Font)> Languages = new()
    {
        ["zh-CN"] = ("简体中文", "Source Han Sans SC VF"),
    };

    public static IEnumerable<LanguageComboBoxItemViewModel> LanguageList =>
        Languages.Select(l => new LanguageComboBoxItemViewModel(l.Key, l.Value.DisplayName));

    public static IReadOnlyDictionary<string, FontFamily> FontFamilyDictionary { get; } =
        Fonts.SystemFontFamilies.GroupBy(f => f.Source).ToDictionary(g => g.Key, g => g.First());

    /// <summary>
    /// Makes the language's font the default one and applies it to the open windows.
    /// </summary>
    public static void SetDefaultFont(string language)
    {
        if (!Languages.TryGetValue(language, out var entry)) return;

        SetFontFamily(entry.Font);
    }

    /// <summary>
    /// Stores the font family as the default one and applies it to the open windows.
    /// </summary>
    public static void SetFontFamily(string fontFamily)
    {
        ViewSettings.Default.FontFamily = fontFamily;
        foreach (Window window in Application.Current.Windows)
        {
            window.FontFamily = new FontFamily(fontFamily);
        }
    }

    public static T? GetDataContextFromSender<T>(object sender) where T : class
    {
        return (sender as FrameworkElement)?.DataContext as T;
    }

    /// <summary>
    /// The first descendant of type T, depth first.
    /// </summary>
    public static T? FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T found) return found;
            if (child.FindVisualChild<T>() is { } descendant) return descendant;
        }

        return null;
    }

    /// <summary>
    /// The nearest ancestor of type T, not counting the control itself.
    /// </summary>
    public static T? GetParentOfType<T>(this DependencyObject control) where T : DependencyObject
    {
        for (var parent = VisualTreeHelper.GetParent(control); parent != null; parent = VisualTreeHelper.GetParent(parent))
        {
            if (parent is T found) return found;
        }

        return null;
    }
}
