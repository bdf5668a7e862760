/*
 * Keeps two lists of axial images: an available list on the left and a selected list on the right.
 * Each list is exposed through its default WPF collection view for binding. Images move between
 * the lists through the add-all, remove-all and toggle commands, or by drag and drop, with this
 * class acting as the drop target that either reorders within one list or moves an image across
 * lists. Both lists are restored from shared data at construction, falling back to the configured
 * images on the left, and are written back only when SaveData is called.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using GongSolutions.Wpf.DragDrop;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;

namespace Rentenia.ViewModels;

public partial class AxialOverviewSetControlViewModel : ObservableObject, IDropTarget
{
    public ICollectionView SelectedItems { get; set; }
    private ObservableCollection<AxialImage> ListDataLefts { get; } = [];
    private ObservableCollection<AxialImage> ListDataRights { get; } = [];

    private ICollectionView? _items;
    private readonly IDataBlockLoader _dataBlockLoader;
    private readonly IConfigService _configService;

    public ICollectionView? Items
    {
        get => _items;
        set
        {
            SetProperty(ref _items, value);
            if (_items != null)
            {
                // Every change to the view re-raises ItemsCount, so a bound count stays current.
                _items.CollectionChanged += (_, _) => { OnPropertyChanged(nameof(ItemsCount)); };
            }
        }
    }

    /// <summary>
    /// Counts by enumerating the view, so items hidden by a filter on the view are not counted; the
    /// result is zero when no view is set.
    /// </summary>
    public int ItemsCount => Items?.OfType<object>().Count() ?? 0;

    public AxialOverviewSetControlViewModel(IDataBlockLoader dataBlockLoader, IConfigService configService)
    {
        _dataBlockLoader = dataBlockLoader;
        _configService = configService;
        InitData();

        // GetDefaultView returns the shared default view for each collection, so every binding to
        // the same collection sees the same view and current item.
        Items = CollectionViewSource.GetDefaultView(ListDataLefts);
        SelectedItems = CollectionViewSource.GetDefaultView(ListDataRights);
    }

    private void InitData()
    {
        // Stored data takes priority over configuration, so a selection saved earlier by SaveData
        // is restored on reopening.
        if (_dataBlockLoader.SharedDataContainsKey("axialOverlayData"))
        {
            var items =
                _dataBlockLoader
                    .GetSharedData<Dictionary<string, IEnumerable<AxialImage>>>("axialOverlayData");
            // The stored dictionary must hold both "L" and "R"; if either key is missing, the
            // indexer throws KeyNotFoundException.
            ListDataLefts.AddRange(items["L"]);
            ListDataRights.AddRange(items["R"]);
        }
        else
        {
            // Without stored data, every configured image starts on the left and nothing is
            // selected.
            var axialImages = _configService.GetAxialConfig();
            ListDataLefts.AddRange(axialImages);
        }
    }

    public void SaveData()
    {
        var dictionary = new Dictionary<string, IEnumerable<AxialImage>>
        {
            { "L", ListDataLefts },
            { "R", ListDataRights }
        };
        _dataBlockLoader.SaveSharedData("axialOverlayData", dictionary);
    }

    [RelayCommand]
    private void AddAll()
    {
        foreach (var item in ListDataLefts)
        {
            ListDataRights.Add(item);
        }

        // The list is cleared after the loop because changing a collection while enumerating it
        // would throw.
        ListDataLefts.Clear();
    }

    [RelayCommand]
    private void RemoveAll()
    {
        foreach (var item in ListDataRights)
        {
            ListDataLefts.Add(item);
        }

        ListDataRights.Clear();
    }

    [RelayCommand]
    private void AddOrDelete(object? parm)
    {
        if (parm is not AxialImage axialImage) return;
        if (ListDataRights.Contains(axialImage))
        {
            ListDataRights.Remove(axialImage);
            ListDataLefts.Add(axialImage);
        }
        else
        {
            // An image not on the right is taken from the left; if it was on neither list, Remove
            // does nothing and the image is still added to the right.
            ListDataLefts.Remove(axialImage);
            ListDataRights.Add(axialImage);
        }
    }

    private void HandleSameControlReorder(IDropInfo dropInfo, AxialImage draggedItem)
    {
        // Drags that start in the list box named Source1 are not reordered.
        if ((dropInfo.DragInfo.VisualSource as System.Windows.Controls.ListBox)?.Name == "Source1") return;
        var sourceCollection = (CollectionView)dropInfo.DragInfo.SourceCollection;
        var targetCollection = (CollectionView)dropInfo.TargetCollection;

        // These casts need the views to wrap ObservableCollection<AxialImage> instances, as the
        // constructor sets up; any other source throws InvalidCastException.
        var sourceItems = (ObservableCollection<AxialImage>)sourceCollection.SourceCollection;
        var targetItems = (ObservableCollection<AxialImage>)targetCollection.SourceCollection;

        int oldIndex = sourceItems.IndexOf(draggedItem);
        int newIndex = dropInfo.InsertIndex;
        // InsertIndex counts the dragged item still in place, so a downward move needs one less
        // after removal: in [A,B,C,D], dragging A to InsertIndex 3 gives newIndex 2 and the result
        // [B,C,A,D].
        if (oldIndex < newIndex)
        {
            newIndex--;
        }

        sourceItems.RemoveAt(oldIndex);
        // An index at or past the end appends the item instead.
        if (newIndex < targetItems.Count)
        {
            targetItems.Insert(newIndex, draggedItem);
        }
        else
        {
            targetItems.Add(draggedItem);
        }
    }

    private void HandleDifferentControlMove(IDropInfo dropInfo, AxialImage draggedItem)
    {
        var sourceCollection = (CollectionView)dropInfo.DragInfo.SourceCollection;
        var targetCollection = (CollectionView)dropInfo.TargetCollection;

        var sourceItems = (ObservableCollection<AxialImage>)sourceCollection.SourceCollection;
        var targetItems = (ObservableCollection<AxialImage>)targetCollection.SourceCollection;

        // The item leaves a different collection, so the target's indices are unchanged and
        // InsertIndex is used as it is.
        sourceItems.Remove(draggedItem);

        if (dropInfo.InsertIndex < targetItems.Count)
        {
            targetItems.Insert(dropInfo.InsertIndex, draggedItem);
        }
        else
        {
            targetItems.Add(draggedItem);
        }
    }

    public void DragOver(IDropInfo dropInfo)
    {
        // Every drag is accepted as a move; Drop ignores data that is not an AxialImage.
        dropInfo.Effects = System.Windows.DragDropEffects.Move;
        dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
    }

    public void Drop(IDropInfo dropInfo)
    {
        if (dropInfo.Data is not AxialImage draggedItem) return;

        if (IsSameControl(dropInfo))
        {
            HandleSameControlReorder(dropInfo, draggedItem);
        }
        else
        {
            HandleDifferentControlMove(dropInfo, draggedItem);
        }
    }

    public void Confirm()
    {
        WeakReferenceMessenger.Default.Send(new AxialOverLayMessage());
    }

    private bool IsSameControl(IDropInfo dropInfo)
    {
        // Compares the UI elements by reference: the same list box means a reorder, otherwise the
        // item moves across lists.
        return dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget;
    }
}
