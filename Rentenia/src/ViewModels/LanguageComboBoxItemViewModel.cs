using CommunityToolkit.Mvvm.ComponentModel;

namespace Rentenia.ViewModels;

/// <summary>
/// A language of the settings combo box; Language is the value written to Settings.Language.
/// </summary>
public class LanguageComboBoxItemViewModel : ObservableObject
{
    public string Language { get; }
    public string DisplayName { get; }

    public LanguageComboBoxItemViewModel(string language, string displayName)
    {
        Language = language;
        DisplayName = displayName;
    }

    public override string ToString()
    {
        return DisplayName;
    }
}
