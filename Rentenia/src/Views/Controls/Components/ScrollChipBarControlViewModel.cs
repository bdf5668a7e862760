/*
 * Drives a two-row chip bar: the first row lists root tags taken from a dictionary's keys, and
 * selecting one fills the second row with that tag's regions. Selecting a tag also selects its
 * first region, and selecting a region marks it and broadcasts it through the messenger. InitData
 * must run before the commands, since they read the dictionary it stores.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models.Data;
using Rentenia.Utility;

namespace Rentenia.Views.Controls.Components;

public partial class ScrollChipBarControlViewModel : ObservableObject
{
    public ObservableCollection<NavigationBarData> Items { get; } = [];
    public ObservableCollection<NavigationBarData> SecondItems { get; } = [];

    [ObservableProperty]
    private bool _canScrollLeft;

    [ObservableProperty]
    private bool _canScrollRight;

    [ObservableProperty]
    private bool _hasOverflow;

    [ObservableProperty]
    private NavigationBarData? _selectedItem;

    [ObservableProperty]
    private string _regionCountText = string.Empty;

    [ObservableProperty]
    private ICommand? _scrollPageLeftCommand;

    [ObservableProperty]
    private ICommand? _scrollPageRightCommand;

    /// <summary>
    /// Maps each root tag id to its region ids.
    /// </summary>
    private Dictionary<string, List<string>> _itemDictionary = new Dictionary<string, List<string>>();

    public void InitData(Dictionary<string, List<string>> allTags)
    {
        Items.Clear();
        _itemDictionary = allTags;
        var items = allTags.Keys.Select(rootTagKey =>
            new NavigationBarData()
            {
                Id = rootTagKey,
                Label = RenteniaUtility.ParseServerString(rootTagKey, "")
            });
        foreach (var item in items)
        {
            Items.Add(item);
        }

        // First throws InvalidOperationException when allTags has no keys, so at least one tag is
        // expected.
        SelectTagItem(Items.First());
    }

    [RelayCommand]
    public void SelectTagItem(object selectTag)
    {
        if (selectTag is not NavigationBarData navigationBarData) return;

        foreach (var item in Items)
        {
            // Reference comparison marks only the chip that was passed in.
            item.IsSelected = item == navigationBarData;
        }

        SecondItems.Clear();
        // First-row chip Ids come from the dictionary keys, so this lookup finds them; any other
        // Id throws KeyNotFoundException.
        var list = _itemDictionary[navigationBarData.Id];
        // With no regions, SecondItems stays empty, the count shows 0 and no region is selected.
        if (list.Count <= 0)
        {
            RegionCountText = "0";
            SelectedItem = null;
            return;
        }

        foreach (var item in list)
        {
            SecondItems.Add(new NavigationBarData()
            { Id = item, Label = RenteniaUtility.ParseServerString(item, "ServerString##") });
        }

        // For three regions the text reads "3" and the first region is selected, which also sends
        // the message.
        RegionCountText = SecondItems.Count.ToString();
        SelectRegion(SecondItems.First());
    }

    [RelayCommand]
    public void SelectRegion(object selectRegion)
    {
        if (selectRegion is not NavigationBarData navigationBarData) return;
        foreach (var item in SecondItems)
        {
            item.IsSelected = item == navigationBarData;
        }

        SelectedItem = navigationBarData;
        // The message carries the chip object itself, so receivers get both its Id and its Label.
        WeakReferenceMessenger.Default.Send(new RoiTabChangedRegionMessage(SelectedItem));
    }
}
