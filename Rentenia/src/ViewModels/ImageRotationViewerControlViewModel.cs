/*
 * Shows one structure image series, an atlas mask series and the mask series of ROI lists together
 * at a single slice, keeping slices in step through the messenger. Navigation, window-level
 * changes, locating an ROI and the end of loading all send an index-change message keyed by
 * ImageIndexSyncKey, and Receive turns it into CurrentIndex on every viewer with that key, whose
 * setter moves all the series. Init replaces the default plain structure series with one built for
 * StructDataType or one shared through the data block loader, so it decides which series type
 * LoadData fills. ROI lists arrive per tab through MaskChangedMessage, and RoiTabChangedMessage
 * chooses which list is shown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Rentenia.ViewModels;

public class ImageRotationViewerControlViewModel : ObservableRecipient,
  IRecipient<ImageRotationViewerIndexChangeMessage>,
  IRecipient<RoiTabChangedMessage>,
  IRecipient<MaskChangedMessage>,
  IRecipient<LocateRoiMessage>,
  IRenteniaModuleViewModel
{
  private ColorBarControlViewModel _colorBarControlViewModel;
  private string _displayName = string.Empty;
  private int _maxIndex;
  private int _currentIndex;
  private readonly ILogger _logger;
  private readonly IDataBlockLoader _dataBlockLoader;

  /// <summary>
  /// ROI lists by tab index; TryAdd keeps the first list for a tab until LoadData or ClearData
  /// clears the dictionary.
  /// </summary>
  private readonly Dictionary<int, IEnumerable<RoiExpanderControlViewModel>> _roiDictionary = new();
  public IImageSeries StructureImageSeries { get; private set; }
  public IImageSeries AtlasMaskImageSeries { get; private set; }

  public ImageRotationViewerControlViewModel(ILogger logger, IDataBlockLoader dataBlockLoader)
  {
    _logger = logger;
    _dataBlockLoader = dataBlockLoader;
    WeakReferenceMessenger.Default.RegisterAll(this);
    // default to empty image series
    StructureImageSeries = new PlainImageSeries();
    AtlasMaskImageSeries = new PlainImageSeries();
  }

  public int MaxIndex
  {
    get => _maxIndex;
    private set => SetProperty(ref _maxIndex, value);
  }

  public int CurrentIndex
  {
    get => _currentIndex;
    // CurrentIndex is 1-based while the series take 0-based indices, so slice 5 sets image 4, and
    // with 0 slices this passes -1. The lines after SetProperty run even when the value is
    // unchanged, which lets a self-assignment push the index into newly shown ROI masks.
    private set
    {
      SetProperty(ref _currentIndex, value);
      StructureImageSeries.SetImageIndex(CurrentIndex - 1);
      AtlasMaskImageSeries.SetImageIndex(CurrentIndex - 1);
      foreach (var roi in _roiDictionary.SelectMany(keyValuePair => keyValuePair.Value))
        roi.MaskImageSeries.SetImageIndex(CurrentIndex - 1);
    }
  }

  public string DisplayName
  {
    get => _displayName;
    set => SetProperty(ref _displayName, value);
  }

  public ImageRotationViewerDataType StructDataType { get; set; }
  public ObservableCollection<RoiExpanderControlViewModel> CurrentRoiCollection { get; } = new();
  public ColorBarControlViewModel ColorBarControlViewModel
  {
    get => _colorBarControlViewModel;
    set => SetProperty(ref _colorBarControlViewModel, value);
  }

  public double WindowCenterModifier
  {
    get => StructureImageSeries.WindowCenterModifier;
    set {
      StructureImageSeries.WindowCenterModifier = value;
      // Re-sending the current index makes the setter run again on each viewer sharing the key, so
      // the new window level is applied; with an empty key no viewer acts on it.
      WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(ImageIndexSyncKey, CurrentIndex));
    }
  }

  public double WindowWidthModifier
  {
    get => StructureImageSeries.WindowWidthModifier;
    set {
      StructureImageSeries.WindowWidthModifier = value;
      WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(ImageIndexSyncKey, CurrentIndex));
    }
  }

  public string AtlasMaskLoadPath { get; set; } = string.Empty;
  public string StructLoadPath { get; set; } = string.Empty;
  public string ImageIndexSyncKey { get; set; } = string.Empty;

  public string AtlasId { get; set; } = string.Empty;

  public void NextImage()
  {
    // Only broadcasts; CurrentIndex changes when Receive handles the message. At slice 3 of 9 it
    // sends 4 and logs 3, the 0-based index of slice 4.
    if (CurrentIndex >= MaxIndex) return;
    _logger.LogInformation("Next image, showing {i}", CurrentIndex);
    WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(ImageIndexSyncKey, CurrentIndex + 1));
  }

  public void PrevImage()
  {
    if (CurrentIndex <= 1) return;
    // At slice 3 it sends 2 and logs 1, the 0-based index of slice 2.
    _logger.LogInformation("Prev image, showing {i}", CurrentIndex - 2);
    WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(ImageIndexSyncKey, CurrentIndex - 1));
  }

  public async Task LoadData(DataBlock dataBlock)
  {
    // ROI lists are dropped when a load starts; the summaries' lists arrive while it runs, through
    // MaskChangedMessage.
    _roiDictionary.Clear();

    // load info json and build color bar control view model
    if (!string.IsNullOrEmpty(AtlasId))
    {
      var info = _dataBlockLoader.GetSharedData<AdditionalInfoJson>("additionalInfo");
      var infoIndex = info.AtlasInfoList.FindIndex(item => item.AtlasName == AtlasId);
      // With an unknown atlas id the previous color bar view model is left in place.
      if (infoIndex < 0)
      {
        _logger.LogWarning("Unknown atlas id: {id}", AtlasId);
      }
      else
      {
        ColorBarControlViewModel = ActivatorUtilities.CreateInstance<ColorBarControlViewModel>(ServiceProviderFactory.ServiceProvider);
        var atlasInfo = info.AtlasInfoList[infoIndex];
        // Range[0] and Range[1] of the matching atlas entry become the color bar's minimum and
        // maximum.
        ColorBarControlViewModel.ColorBarRangeMin = atlasInfo.Range[0];
        ColorBarControlViewModel.ColorBarRangeMax = atlasInfo.Range[1];
        ColorBarControlViewModel.ColorBarUnit = atlasInfo.Unit;
      }
    }

    // load mask and structure
    if (!string.IsNullOrEmpty(AtlasMaskLoadPath))
    {
      // Both load paths are relative to the data block's result folder; an empty path skips that
      // series and keeps what it holds.
      await AtlasMaskImageSeries.LoadData(System.IO.Path.Combine(dataBlock.ResultPath, AtlasMaskLoadPath));
    }
    
    if (!string.IsNullOrEmpty(StructLoadPath))
    {
      await StructureImageSeries.LoadData(System.IO.Path.Combine(dataBlock.ResultPath, StructLoadPath));
    }

    MaxIndex = StructureImageSeries.Count;
    // Starts at the middle slice through the sync message; the index is 1-based, so with 9 slices
    // that is 5, with 1 slice 1, and with 0 slices it is 0.
    WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(ImageIndexSyncKey, (MaxIndex + 1) / 2));
  }

  public void Init()
  {
    // The key is built from the load path, so viewers loading the same structure path get one
    // shared series instance, while the atlas mask series is always new.
    var cacheKey = $"structureImageSeries{StructLoadPath}";
    if (_dataBlockLoader.SharedDataContainsKey(cacheKey))
    {
      StructureImageSeries = _dataBlockLoader.GetSharedData<IImageSeries>(cacheKey);
    }
    else
    {
      StructureImageSeries = BuildImageSeries(StructDataType);
      _dataBlockLoader.SaveSharedData(cacheKey, StructureImageSeries);
    }
    AtlasMaskImageSeries = BuildImageSeries(ImageRotationViewerDataType.PlainImage);
  }

  private static IImageSeries BuildImageSeries(ImageRotationViewerDataType type)
  {
    // Any type besides these three throws.
    return type switch
    {
      ImageRotationViewerDataType.Dicom2D => new Dicom2DImageSeries(),
      ImageRotationViewerDataType.Dicom3D => new Dicom3DImageSeries(),
      ImageRotationViewerDataType.PlainImage => new PlainImageSeries(),
      _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
    };
  }

  public void SetDefaultWindowLevel()
  {
    // A modifier of 1 on width and center is used as the default level.
    StructureImageSeries.WindowWidthModifier = 1;
    StructureImageSeries.WindowCenterModifier = 1;
    WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(ImageIndexSyncKey, CurrentIndex));
  }

  public void AddRoiListToDictionary(int tabIndex, IEnumerable<RoiExpanderControlViewModel> list)
  {
    _roiDictionary.TryAdd(tabIndex, list);
  }

  public void Receive(ImageRotationViewerIndexChangeMessage message)
  {
    // An empty sync key turns off syncing for this viewer; Item1 is the key and Item2 the 1-based
    // index.
    if (ImageIndexSyncKey == string.Empty || ImageIndexSyncKey != message.Value.Item1) return;
    CurrentIndex = message.Value.Item2;
  }

  public void Receive(RoiTabChangedMessage message)
  {
    // The collection is cleared first, so the fallback branch runs whenever the tab is unknown and
    // any list exists; with no lists the method returns leaving the view empty and DisplayName
    // unchanged.
    CurrentRoiCollection.Clear();
    if (_roiDictionary.TryGetValue(message.Value, out var roiList))
    {
      CurrentRoiCollection.AddRange(roiList.OrderBy(item => item.ZIndex));
      // The header comes from an application resource named by tab index, and is empty when no
      // such resource exists.
      DisplayName = (string) System.Windows.Application.Current.TryFindResource($"RoiTabHeader{message.Value}") ?? string.Empty;
    }
    else if (CurrentRoiCollection.Count == 0 && _roiDictionary.Count > 0)
    {
      var keyValuePair = _roiDictionary.First();
      CurrentRoiCollection.AddRange(keyValuePair.Value.OrderBy(item => item.ZIndex));
      DisplayName = (string) System.Windows.Application.Current.TryFindResource($"RoiTabHeader{keyValuePair.Key}") ?? string.Empty;
    }
    else
    {
      return;
    }
    // Self-assignment reruns the setter so the masks of the ROIs just listed move to the current
    // slice.
    CurrentIndex = _currentIndex;
  }

  /// <summary>
  /// Takes the ROI lists of the tabs with an index from the shared "roiCollection".
  /// </summary>
  public void Receive(MaskChangedMessage message)
  {
    // Without the static tab-id map nothing is taken; tab ids absent from the map are skipped
    // below.
    if (RoiSummaryControlViewModel.RoiTabIdToTabIndexDictionary is not { } tabIndices) return;
    // The collection is enumerated under RoiCollectionLock, the same lock object the summary view
    // model exposes.
    lock (RoiSummaryControlViewModel.RoiCollectionLock)
    {
      if (!_dataBlockLoader.SharedDataContainsKey(RoiSummaryControlViewModel.RoiCollectionKey)) return;
      var roiCollection = _dataBlockLoader.GetSharedData<Dictionary<string, ConcurrentBag<RoiExpanderControlViewModel>>>(RoiSummaryControlViewModel.RoiCollectionKey);
      foreach (var (roiTabId, roiList) in roiCollection)
      {
        if (tabIndices.TryGetValue(roiTabId, out var tabIndex))
          AddRoiListToDictionary(tabIndex, roiList);
      }
    }
  }

  /// <summary>
  /// Goes to the slice where the located ROI's mask is largest, when it is shown here.
  /// </summary>
  public void Receive(LocateRoiMessage message)
  {
    // Only ROIs in the shown list react, and only when a jump index exists; that index is 0-based,
    // so +1 turns it into the 1-based slice.
    if (!CurrentRoiCollection.Contains(message.Value) || message.Value.MaskImageSeries.MaskJumpToIndex is not { } index) return;
    WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(ImageIndexSyncKey, index + 1));
  }

  public void ClearData()
  {
    // Disposes both series, drops every ROI list and stops receiving messages.
    StructureImageSeries.Dispose();
    AtlasMaskImageSeries.Dispose();
    _roiDictionary.Clear();
    CurrentRoiCollection.Clear();
    WeakReferenceMessenger.Default.UnregisterAll(this);
  }
}
