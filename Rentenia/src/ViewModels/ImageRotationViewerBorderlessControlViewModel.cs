/*
 * A slice viewer that overlays a region or mask series on a structural background series and keeps
 * its slice position in step with other viewers. Navigation and window-level changes do not set
 * the index directly: they broadcast an ImageRotationViewerIndexChangeMessage tagged with
 * ImageIndexSyncKey. Receive then applies that message on every registered viewer, including the
 * sender, so all viewers sharing a key move together. CurrentIndex is 1-based, while the series
 * are indexed from 0. Dispose frees both series and unregisters from the messenger.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Rentenia.ViewModels;

public partial class ImageRotationViewerBorderlessControlViewModel : ControlViewModelBase,
    IRecipient<ImageRotationViewerIndexChangeMessage>
{
    [ObservableProperty] private int _maxIndex;

    private int _currentIndex;

    public int CurrentIndex
    {
        get => _currentIndex;
        private set
        {
            SetProperty(ref _currentIndex, value);
            // The index is shifted to the 0-based series index, so CurrentIndex 1 shows series
            // image 0. Both series are updated even when SetProperty finds the value unchanged.
            StructureImageSeries.SetImageIndex(CurrentIndex - 1);
            RegionImageSeries.SetImageIndex(CurrentIndex - 1);
        }
    }

    public double WindowCenterModifier
    {
        get => StructureImageSeries.WindowCenterModifier;
        set
        {
            StructureImageSeries.WindowCenterModifier = value;
            // Sending the current index back through the messenger makes Receive set CurrentIndex
            // again. That calls SetImageIndex on both series, even though the index has not
            // changed.
            WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(
                ImageIndexSyncKey, CurrentIndex));
        }
    }

    public double WindowWidthModifier
    {
        get => StructureImageSeries.WindowWidthModifier;
        set
        {
            StructureImageSeries.WindowWidthModifier = value;
            WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(
                ImageIndexSyncKey, CurrentIndex));
        }
    }

    [ObservableProperty] private bool _colorBarVisible;

    private readonly Microsoft.Extensions.Logging.ILogger _logger;

    public IImageSeries StructureImageSeries { get; private set; }
    public IImageSeries RegionImageSeries { get; private set; }

    public ColorBarControlViewModel ColorBarControlViewModel { get; set; }

    public ImageRotationViewerBorderlessControlViewModel(
        Microsoft.Extensions.Logging.ILogger logger,
        string resultPath,
        string imageIndexSyncKey)
    {
        _logger = logger;
        InitTitleByResource(imageIndexSyncKey);

        ResultPath = resultPath;

        StructureImageSeries = new Dicom3DImageSeries();
        RegionImageSeries = new Dicom3DImageSeries
        {
            IsMask = true
        };

        ColorBarControlViewModel = ServiceProviderFactory.GetOrCreate<ColorBarControlViewModel>();

        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    /// <summary>
    /// Paths are relative to ResultPath. Here the slice count comes from the structural series,
    /// whereas the config overload uses the region series.
    /// </summary>
    public async Task LoadDataAsync(RegionGroupData region, string backImagePath)
    {
        if (!string.IsNullOrEmpty(region.DcmFilePath))
            await RegionImageSeries.LoadData(Path.Combine(ResultPath, region.DcmFilePath));

        if (!string.IsNullOrEmpty(backImagePath))
            await StructureImageSeries.LoadData(Path.Combine(ResultPath, backImagePath));

        MaxIndex = StructureImageSeries.Count;
    }

    public async Task LoadDataAsync(RoiModuleConfig roiModuleConfig)
    {
        if (roiModuleConfig is AxialImage { IsGray: false })
            RegionImageSeries.IsMask = true;

        if (!string.IsNullOrEmpty(roiModuleConfig.BackgroundImageFilePath))
            await StructureImageSeries.LoadData(Path.Combine(ResultPath, roiModuleConfig.BackgroundImageFilePath));

        if (!string.IsNullOrEmpty(roiModuleConfig.ImageFilePath))
            await RegionImageSeries.LoadData(Path.Combine(ResultPath, roiModuleConfig.ImageFilePath));

        // A colour bar is shown only for an axial image that has a unit. Other configs return
        // after the slice count is set.
        MaxIndex = RegionImageSeries.Count;

        if (roiModuleConfig is not AxialImage axialImage) return;

        if (string.IsNullOrEmpty(axialImage.Unit)) return;

        if (!axialImage.IsGray)
            RegionImageSeries.IsMask = true;

        ColorBarVisible = true;
        ColorBarControlViewModel.LoadData(axialImage.IsGray, axialImage.Range, axialImage.Unit);
    }

    [RelayCommand]
    private void SetDefaultWindowLevel()
    {
        // A modifier of 1 is treated as the default window level, and it is then re-applied
        // through the same message path as a manual change.
        StructureImageSeries.WindowWidthModifier = 1;
        StructureImageSeries.WindowCenterModifier = 1;
        WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(
            ImageIndexSyncKey, CurrentIndex));
    }

    public void NextImage()
    {
        // This keeps the target within 1..MaxIndex. With MaxIndex 0 nothing is sent. The logged
        // number is the new 0-based series index: going from 3 to 4 logs 3.
        if (CurrentIndex >= MaxIndex) return;
        _logger.LogInformation($"Next image, showing {CurrentIndex}");
        WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(
            ImageIndexSyncKey, CurrentIndex + 1));
    }

    public void PrevImage()
    {
        if (CurrentIndex <= 1) return;
        // Going from 3 to 2 logs 1, the 0-based series index of the new slice.
        _logger.LogInformation($"Prev image, showing {CurrentIndex - 2}");
        WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(
            ImageIndexSyncKey, CurrentIndex - 1));
    }

    public void Receive(ImageRotationViewerIndexChangeMessage message)
    {
        // An axial viewer accepts every message, whatever its key. Other viewers ignore messages
        // when their key is empty or differs; for example, key "A" ignores a message for "B". The
        // incoming index is applied without a bounds check.
        if (ImageIndexSyncKey == string.Empty ||
            ImageIndexSyncKey != message.Value.Item1)
            if (IsAxial == false)
                return;

        CurrentIndex = message.Value.Item2;
    }

    public bool IsAxial = false;

    public override void Dispose()
    {
        base.Dispose();
        StructureImageSeries.Dispose();
        RegionImageSeries.Dispose();
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }
}
