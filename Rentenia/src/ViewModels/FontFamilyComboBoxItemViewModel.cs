/*
 * Wraps one font family name for a combo box, with a display name resolved once in the
 * constructor. It tries an application resource named FontFamilyDisplayName plus the name with
 * whitespace removed, then the zh-CN family name from the view font dictionary. Failing both, it
 * logs a warning and uses the raw name.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Utility;
using Microsoft.Extensions.Logging;
#pragma warning disable CS8618

namespace Rentenia.ViewModels;

public class FontFamilyComboBoxItemViewModel : ObservableObject
{
    private readonly ILogger _logger;

    public string FontFamily { get; }
    public string DisplayName { get; }

    public FontFamilyComboBoxItemViewModel(ILogger logger, string fontFamily)
    {
        _logger = logger;
        FontFamily = fontFamily;

        DisplayName = TryFindDisplayName();
    }


    /// <summary>
    /// Returns the raw family name rather than DisplayName.
    /// </summary>
    public override string ToString()
    {
        return FontFamily;
    }

    private string TryFindDisplayName()
    {
        var resourceName = $"FontFamilyDisplayName{FontFamily.RemoveAllWhiteSpace()}";
        // The cast throws if a resource with this name exists but is not a string.
        if (Application.Current.TryFindResource(resourceName) is { } displayName)
            return (string)displayName;

        if (Views.Utility.ViewUtility.FontFamilyDictionary.TryGetValue(FontFamily, out var fontFamily) && fontFamily.FamilyNames.TryGetValue(XmlLanguage.GetLanguage("zh-CN"), out var name))
            return name;

        _logger.LogWarning("Cannot find display for font {0}", FontFamily);
        return FontFamily;
    }
}
