using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.ViewModels.Utility;

namespace Rentenia.ViewModels;

/// <summary>
/// One report section: its header, its key (a ReportModules JSON name such as "cbf") and its items,
/// with a select-all state in Items.CheckBoxChecked.
/// </summary>
public class ReportModuleExpanderViewModel : ObservableObject
{
    public ReportModuleExpanderViewModel(string header, string key, IEnumerable<ReportModuleItemViewModel> items)
    {
        Header = header;
        Key = key;
        Items.AddRange(items);
    }

    public string Header { get; }

    public string Key { get; }

    public SelectableObservableCollection<ReportModuleItemViewModel> Items { get; } = new();
}
