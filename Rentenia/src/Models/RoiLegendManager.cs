using System.Collections.ObjectModel;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Utility;

namespace Rentenia.Models;

/// <summary>
/// Keeps the legend items of every region tab and shows those of the tab last selected through
/// RoiTabChangedMessage.
/// </summary>
public class RoiLegendManager : ObservableObject, IRoiLegendManager, IRecipient<RoiTabChangedMessage>
{
    private Dictionary<string, List<LegendItem>>? _itemsByTab;
    private HashSet<(string, string)>? _ids;
    private string? _currentTab;

    public RoiLegendManager()
    {
        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    private ObservableCollection<LegendItem>? _items;

    public ObservableCollection<LegendItem> Items => _items ??= [];

    public void Clear()
    {
        // Dropped rather than emptied, so a result without legends never builds them.
        _itemsByTab = null;
        _ids = null;
        _items = null;
        OnPropertyChanged(nameof(Items));
    }

    public void AddItem(int tabKey, string id, string name, string fullName, Color color)
    {
        AddItem(tabKey.ToString(), id, name, fullName, color);
    }

    public void AddItem(string tabKey, string id, string name, string? fullName, string color)
    {
        AddItem(tabKey, id, name, fullName ?? string.Empty, (Color)ColorConverter.ConvertFromString(color));
    }

    private void AddItem(string tabKey, string id, string name, string fullName, Color color)
    {
        // A tab's left and right summaries add the same groups; the first one counts.
        if (!(_ids ??= []).Add((tabKey, id))) return;
        AddItem(tabKey, new LegendItem { ItemName = name, ItemFullName = fullName, ItemColor = color });
    }

    private void AddItem(string tabKey, LegendItem item)
    {
        _itemsByTab ??= [];
        if (!_itemsByTab.TryGetValue(tabKey, out var items))
        {
            _itemsByTab[tabKey] = items = [];
        }

        items.Add(item);
        if (tabKey == _currentTab)
        {
            Items.Add(item);
        }
    }

    private void ShowTab(string tabKey)
    {
        _currentTab = tabKey;
        Items.Clear();
        Items.AddRange(_itemsByTab?.GetValueOrDefault(tabKey) ?? []);
    }

    public void Receive(RoiTabChangedMessage message)
    {
        ShowTab(message.TabKey);
    }
}
