/*
 * View model for a mosaic image panel that loads mosaic bitmaps and their ROI overlays from a data
 * block, then switches between an axial overview and one selected mosaic image. LoadData fills
 * MosaicImageCollection and rebuilds a map from image id and ROI tab index to ordered ROI
 * collections. SetSelectedMosaicImage and the RoiTabChangedMessage handler each update one half of
 * the current key (image id or tab index) and then call UpdateRoi, which reads that map. LoadData
 * must run before selection, because it clears and rebuilds the map.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Application = System.Windows.Application;

namespace Rentenia.ViewModels
{
    public class MosaicImageGroupControlViewModel : ObservableObject, IRecipient<RoiTabChangedMessage>, IRenteniaModuleViewModel
    {
        public ImageRotationViewerGroupControlViewModel AxialOverviewViewModel { get; }
        private bool _axialOverviewVisible;
        /// <summary>
        /// Setting this to true forces the ROI legend on and the color bar off; setting it to false
        /// leaves both flags unchanged, so callers must set them.
        /// </summary>
        public bool AxialOverviewVisible
        {
            get => _axialOverviewVisible;
            set
            {
                SetProperty(ref _axialOverviewVisible, value);
                if (!value) return;
                RoiLegendVisible = true;
                ColorBarVisible = false;
            }
        }

        private bool _roiLegendVisible;
        public bool RoiLegendVisible
        {
            get => _roiLegendVisible;
            private set => SetProperty(ref _roiLegendVisible, value);
        }

        private bool _colorBarVisible;
        public bool ColorBarVisible
        {
            get => _colorBarVisible;
            private set => SetProperty(ref _colorBarVisible, value);
        }

        public ColorBarControlViewModel ColorBarControlViewModel { get; }

        private readonly IDataBlockLoader _dataBlockLoader;
        private readonly ILogger _logger;

        public IRoiLegendManager RoiLegendManager { get; }

        /// <summary>
        /// Static, so every instance shares it; when false, LoadData skips any mosaic image whose
        /// info has no Range.
        /// </summary>
        public static bool RoiEnabled { get; set; } = true;

        public MosaicImageControlViewModel CurrentMosaicImageControlViewModel { get; }

        public ObservableCollection<MosaicImageData> MosaicImageCollection { get; } = new();

        private string _currentMosaicImageKey = string.Empty;
        private int _currentTabIndex;

        /// <summary>
        /// One ROI collection per pair of mosaic image id and ROI tab index, filled by LoadData and
        /// read by UpdateRoi.
        /// </summary>
        private readonly Dictionary<(string imageId, int tabIndex), ObservableCollection<RoiExpanderControlViewModel>> _roiCollectionDictionary = new();
        /// <summary>
        /// Single shared empty collection handed to the image view when no pair matches, so the
        /// overlay is cleared without a null value.
        /// </summary>
        private readonly ObservableCollection<RoiExpanderControlViewModel> _emptyCollection = new();

        public MosaicImageGroupControlViewModel(IRoiLegendManager roiLegendManager, IDataBlockLoader dataBlockLoader, ILogger logger)
        {
            RoiLegendManager = roiLegendManager;
            _dataBlockLoader = dataBlockLoader;
            _logger = logger;
            AxialOverviewViewModel = ActivatorUtilities.CreateInstance<ImageRotationViewerGroupControlViewModel>(ServiceProviderFactory.ServiceProvider);
            ColorBarControlViewModel = ActivatorUtilities.CreateInstance<ColorBarControlViewModel>(ServiceProviderFactory.ServiceProvider);
            CurrentMosaicImageControlViewModel = ActivatorUtilities.CreateInstance<MosaicImageControlViewModel>(ServiceProviderFactory.ServiceProvider);
            // RegisterAll subscribes this instance to RoiTabChangedMessage through its IRecipient
            // implementation; the messenger holds the recipient only weakly.
            WeakReferenceMessenger.Default.RegisterAll(this);
        }

        public async Task LoadData(DataBlock dataBlock)
        {
            MosaicImageCollection.Clear();
            // The null-forgiving operator assumes the "additionalInfo" shared data was loaded
            // before this call.
            AdditionalInfoJson additionalInfo = _dataBlockLoader.GetSharedData<AdditionalInfoJson>("additionalInfo")!;
            foreach (MosaicImageInfo info in additionalInfo.MosaicImageInfoList)
            {
                if (!RoiEnabled && info.Range == null) continue;
                // Bitmaps load one at a time, each awaited in turn, from FilePath relative to the
                // data block's ResultPath.
                MosaicImageData mosaicImageData = new MosaicImageData(await RenteniaUtility.LoadBitmapAsync(Path.Combine(dataBlock.ResultPath, info.FilePath)), info.ImgId, info);
                MosaicImageCollection.Add(mosaicImageData);
            }
            await AxialOverviewViewModel.LoadData(dataBlock);
            // Showing the overview here also turns on the ROI legend and hides the color bar.
            AxialOverviewVisible = true;
            _roiCollectionDictionary.Clear();
            // With no tab index map, the ROI map stays empty, so UpdateRoi always falls back to
            // the empty collection.
            if (RoiSummaryControlViewModel.RoiTabIdToTabIndexDictionary == null) return;
            var dictionary = _dataBlockLoader.GetSharedData<Dictionary<string, System.Collections.Concurrent.ConcurrentBag<RoiExpanderControlViewModel>>>(RoiSummaryControlViewModel.RoiCollectionKey)!;
            foreach (var mosaicInfo in additionalInfo.MosaicRoiOverlayInfoList)
            {
                if (dictionary.TryGetValue(mosaicInfo.RoiTabId, out var roiBag) &&
                    RoiSummaryControlViewModel.RoiTabIdToTabIndexDictionary.TryGetValue(mosaicInfo.RoiTabId, out int tabIndex))
                {
                    var collection = new ObservableCollection<RoiExpanderControlViewModel>();
                    // Takes a snapshot of the bag at this moment, sorted by ascending ZIndex.
                    collection.AddRange(roiBag.OrderBy(item => item.ZIndex));
                    // For a duplicate image id and tab index pair, the first collection is kept
                    // and the later one is dropped with a warning.
                    if (!_roiCollectionDictionary.TryAdd((mosaicInfo.ImgId, tabIndex), collection))
                    {
                        _logger.LogWarning("Mosaic roi key pair already exists: {imageId}, {tabIndex}", mosaicInfo.ImgId, tabIndex);
                    }
                }
            }
        }

        public void Init()
        {
        }

        public void SetSelectedMosaicImage(MosaicImageData data)
        {
            ColorBarVisible = data.UseColorBar;
            // Exactly one of the legend and the color bar is visible after a selection.
            RoiLegendVisible = !ColorBarVisible;
            AxialOverviewVisible = false;
            CurrentMosaicImageControlViewModel.CurrentMosaicImage = data.Image;
            _currentMosaicImageKey = data.MosaicImageInfo.ImgId;
            UpdateRoi();
            // An image without a Range keeps whatever color bar range, unit and image the previous
            // selection set.
            if (data.MosaicImageInfo.Range == null) return;
            // Range[0] is taken as the minimum and Range[1] as the maximum.
            ColorBarControlViewModel.ColorBarRangeMin = data.MosaicImageInfo.Range[0];
            ColorBarControlViewModel.ColorBarRangeMax = data.MosaicImageInfo.Range[1];
            ColorBarControlViewModel.ColorBarUnit = data.MosaicImageInfo.Unit;
            ColorBarControlViewModel.ImagePath = data.MosaicImageInfo.IsGray ? ColorBarControlViewModel.BlackWhiteColorBarImage : ColorBarControlViewModel.PerfusionColorBarImage;
        }
        
        private void UpdateRoi()
        {
            CurrentMosaicImageControlViewModel.RoiCollection = _roiCollectionDictionary.TryGetValue((_currentMosaicImageKey, _currentTabIndex), out var collection) ? collection : _emptyCollection;
            foreach (MosaicImageData mosaicImageData in MosaicImageCollection)
            {
                // Only images that have ROIs for the current tab get renamed; for tab 2, this
                // looks up the resource "RoiTabHeader2", and a missing resource gives an empty
                // name.
                if (_roiCollectionDictionary.ContainsKey((mosaicImageData.MosaicImageInfo.ImgId, _currentTabIndex)))
                {
                    mosaicImageData.DisplayName = (string)(Application.Current.TryFindResource($"RoiTabHeader{_currentTabIndex}") ?? "");
                }
            }
        }

        /// <summary>
        /// A tab change keeps the selected image and swaps its overlay to the ROI collection for
        /// the new tab index.
        /// </summary>
        public void Receive(RoiTabChangedMessage message)
        {
            _currentTabIndex = message.Value;
            UpdateRoi();
        }
    }
}
