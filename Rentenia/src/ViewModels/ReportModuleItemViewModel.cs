using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.ViewModels.Utility;

namespace Rentenia.ViewModels;

/// <summary>
/// One entry of a report section: its label, the key sent to the server for it, and whether it
/// goes into the report.
/// </summary>
public class ReportModuleItemViewModel(string name, string key, bool isChecked = false) : ObservableObject, ISelectableItem
{
    private bool _isChecked = isChecked;

    public string Name { get; } = name;

    public string Key { get; } = key;

    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }
}
