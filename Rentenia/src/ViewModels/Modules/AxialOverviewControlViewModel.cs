/*
 * Shows a grid of axial image viewers for the current result and lets the user swap any cell for
 * another image. LoadDataAsync reads the shared "axialOverlayData" dictionary and creates viewers
 * for images in its "R" list that are not yet shown. It adds them once all have loaded, orders the
 * grid by "R", and drops any viewer whose image is listed in "L", which becomes the swap list.
 * TabChanged replaces one cell and then rewrites both lists in that shared dictionary to match the
 * grid. An AxialOverLayMessage triggers a load, and a DataLoadedMessage empties the grid.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows;

namespace Rentenia.ViewModels.Modules
{
    public partial class AxialOverviewControlViewModel : ModuleViewModelBase, IRecipient<AxialOverLayMessage>, IRecipient<DataLoadedMessage>
    {
        /// <summary>
        /// Viewers shown in the grid; after each load their order follows the "R" list.
        /// </summary>
        public ObservableCollection<ImageRotationViewerBorderlessControlViewModel> Items { get; } = [];

        /// <summary>
        /// Images offered for swapping into a cell; filled from the "L" list and, after a swap,
        /// also stored back as that shared list itself.
        /// </summary>
        public ObservableCollection<AxialImage> AxialOverviewImgIdList { get; } = [];

        [ObservableProperty]
        private bool _showSwitch;

        [ObservableProperty]
        private bool _showTip = true;

        /// <summary>
        /// Row count for the grid, set from Items.Count by UpdateItemsRows.
        /// </summary>
        [ObservableProperty]
        private int _imageCollectionRows = 1;

        /// <summary>
        /// Viewers created by the running load and not yet in Items; entry i belongs to the load
        /// task at index i of that load's task list, which the fault filter relies on.
        /// </summary>
        private readonly List<ImageRotationViewerBorderlessControlViewModel> _stagedViewModels = [];

        private readonly SemaphoreSlim _loading = new(1, 1);

        private readonly IDataBlockLoader _dataBlockLoader;
        

        private readonly ILogger _logger;

        public AxialOverviewControlViewModel(IDataBlockLoader dataBlockLoader, ILogger logger)
        {
            _dataBlockLoader = dataBlockLoader;
            _logger = logger;
            // Registers for both message types this class receives; Dispose unregisters them.
            WeakReferenceMessenger.Default.RegisterAll(this);
        }

        /// <summary>
        /// Item1 is the image chosen for the cell and Item2 holds the id of the image currently in
        /// that cell; any other argument, or a cell no longer in Items, is ignored.
        /// </summary>
        [RelayCommand]
        private async Task TabChanged(Tuple<object, object> tabData)
        {
            if (tabData.Item1 is not AxialImage newImageInfo)
            {
                return;
            }

            var targetTabId = tabData.Item2.ToString();
            if (string.IsNullOrWhiteSpace(targetTabId))
            {
                return;
            }

            var currentViewModel = FindViewModelByImageId(targetTabId);
            if (currentViewModel is null)
            {
                return;
            }

            // The shared lists are rewritten only after the new viewer has loaded, so an exception
            // from that load leaves them unchanged.
            await ReplaceViewModelAsync(currentViewModel, newImageInfo);
            UpdateAxialOverlayData(newImageInfo, targetTabId);
        }

        public async Task LoadDataAsync()
        {
            // Without a displayed data block or shared overlay data, the method returns without
            // touching the grid or its flags.
            if (_dataBlockLoader.CurrentDisplayingDataBlock == null)
            {
                return;
            }

            if (!_dataBlockLoader.SharedDataContainsKey("axialOverlayData"))
            {
                return;
            }

            var axialParametersDic = _dataBlockLoader.GetSharedData<Dictionary<string, IEnumerable<AxialImage>>>("axialOverlayData");
            // "R" holds the images to show, in display order; the dictionary indexer throws if
            // there is no "R" entry.
            var selectedList = axialParametersDic["R"].ToList();

            // One load at a time stages and adds viewers, so a load that starts while another is
            // loading finds that one's viewers in Items and does not create them again.
            await _loading.WaitAsync();
            try
            {
                var tasks = new List<Task>();

                foreach (var axial in selectedList)
                {
                    // An image already in Items is skipped, so repeating a load only adds images
                    // that are new to the grid.
                    if (!Items.Any(n => n.ImageIndexSyncKey.Equals(axial.ImgId)))
                    {
                        var viewModel = CreateAxialViewModel(axial.ImgId);
                        tasks.Add(viewModel.LoadDataAsync(axial));
                        _stagedViewModels.Add(viewModel);
                    }
                }

                // Items is only changed on the UI thread, and only after every new viewer has
                // finished loading. This keeps the grid from showing half-loaded cells. A viewer
                // whose data failed to load is left out, and the failure is logged.
                await Task.WhenAll(tasks).ContinueWith(loading =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Staged viewers and tasks share indices, so index i keeps a viewer only
                        // if its own load did not fault; e.g. with tasks [ok, faulted, ok] the
                        // first and third viewers are added.
                        var loaded = _stagedViewModels.Where((_, i) => !tasks[i].IsFaulted).ToList();
                        Items.AddRange(loaded);
                        if (loaded.Count > 0)
                        {
                            // A message with the key "All" asks for the middle slice of the first
                            // viewer: with MaxIndex 99 that is (99 + 1) / 2 = 50, and with
                            // MaxIndex 10 it is 11 / 2 = 5.
                            WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage("All", (Items[0].MaxIndex + 1) / 2));
                        }
                        UpdateItemsRows();
                        // Cleared inside the same UI-thread call, so the next load, which waits on
                        // _loading, starts with an empty staging list.
                        _stagedViewModels.Clear();
                    });
                    // The WhenAll task holds every viewer failure in one AggregateException. The
                    // ContinueWith task itself completes normally, so those failures are only
                    // logged and do not reach the caller.
                    if (loading.IsFaulted)
                    {
                        _logger.LogError(loading.Exception, "Error loading axial overview images");
                    }
                });
            }
            finally
            {
                _loading.Release();
            }

            // If nothing has loaded, the tip stays visible and the grid is neither reordered nor
            // filtered.
            if (Items.Count <= 0)
            {
                return;
            }

            ShowTip = false;
            // Keyed by each viewer's ImageIndexSyncKey, which is compared with the ImgId values
            // below.
            var newImageById = Items.ToDictionary(n => n.ImageIndexSyncKey, n => n);

            // Moves each "R" image to its position in that list; e.g. Items [B, A] with "R" [A, B]
            // gives Move(1, 0) at index 0 and then no move at index 1.
            for (var targetIndex = 0; targetIndex < selectedList.Count; targetIndex++)
            {
                var newImageId = selectedList[targetIndex].ImgId;
                if (newImageById.TryGetValue(newImageId, out var viewModel))
                {
                    var currentIndex = Items.IndexOf(viewModel);
                    if (currentIndex != targetIndex)
                    {
                        Items.Move(currentIndex, targetIndex);
                    }
                }
            }

            var needRemoveList = axialParametersDic["L"].ToList();
            // ShowSwitch is reset first and set again only when "L" is non-empty; with an empty
            // "L" the swap list keeps its earlier contents.
            ShowSwitch = false;

            if (needRemoveList.Any())
            {
                ShowSwitch = true;

                // Images in "L" are removed from the grid even if they were just loaded, so an
                // image listed in both lists ends up only in the swap list.
                foreach (var needRemoveImgId in needRemoveList)
                {
                    if (newImageById.TryGetValue(needRemoveImgId.ImgId, out var viewModel))
                    {
                        Items.Remove(viewModel);
                    }
                }

                AxialOverviewImgIdList.Clear();
                AxialOverviewImgIdList.AddRange(needRemoveList);
            }
        }

        /// <summary>
        /// An async void handler has no task to carry its errors, so any failure of the load is
        /// caught and logged here.
        /// </summary>
        public async void Receive(AxialOverLayMessage message)
        {
            try
            {
                await LoadDataAsync();
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error AxialOverLayMessage load data");
            }
        }

        /// <summary>
        /// A newly loaded result starts the overview empty: the cells and the swap list showed the
        /// previous result's images.
        /// </summary>
        public void Receive(DataLoadedMessage message)
        {
            Items.Clear();
            AxialOverviewImgIdList.Clear();
            ShowSwitch = false;
            ShowTip = true;
        }

        private async Task ReplaceViewModelAsync(ImageRotationViewerBorderlessControlViewModel existingViewModel, AxialImage newImageInfo)
        {
            // The cell's current slice and position are read before removal so the new viewer can
            // take both; while it loads, the cell is absent from Items.
            var currentIndex = existingViewModel.CurrentIndex;
            var removeIndex = Items.IndexOf(existingViewModel);
            Items.Remove(existingViewModel);

            var newViewModel = CreateAxialViewModel(newImageInfo.ImgId);
            await newViewModel.LoadDataAsync(newImageInfo);

            Items.Insert(removeIndex, newViewModel);
            // Sent after insertion and keyed by the new image id, so the new viewer moves to the
            // slice the old one was showing.
            WeakReferenceMessenger.Default.Send(new ImageRotationViewerIndexChangeMessage(newImageInfo.ImgId, currentIndex));
            UpdateItemsRows();
        }

        /// <summary>
        /// Swaps the two images between the shared lists: the new image takes the replaced one's
        /// index in "R", and the replaced one is appended to "L" after the new one is removed from
        /// it. With "R" [A, B] and "L" [C], replacing B by C gives "R" [A, C] and "L" [B] when
        /// Remove finds C. Nothing changes if the replaced id is not in "R".
        /// </summary>
        private void UpdateAxialOverlayData(AxialImage newImageInfo, string targetImageId)
        {
            if (!_dataBlockLoader.SharedDataContainsKey("axialOverlayData"))
            {
                return;
            }

            var axialParametersDic = _dataBlockLoader.GetSharedData<Dictionary<string, IEnumerable<AxialImage>>>("axialOverlayData");
            var selectedList = axialParametersDic["R"].ToList();

            var prevImageInfo = selectedList.FirstOrDefault(image => image.ImgId == targetImageId);
            if (prevImageInfo == null!)
            {
                return;
            }

            var currentIndex = selectedList.IndexOf(prevImageInfo);
            selectedList.Remove(prevImageInfo);
            selectedList.Insert(currentIndex, newImageInfo);
            axialParametersDic["R"] = selectedList;

            var needRemoveList = axialParametersDic["L"].ToList();
            needRemoveList.Remove(newImageInfo);
            needRemoveList.Add(prevImageInfo);
            AxialOverviewImgIdList.Clear();
            AxialOverviewImgIdList.AddRange(needRemoveList);
            // The observable swap list itself becomes the "L" entry, so later changes to
            // AxialOverviewImgIdList are also seen through the shared data.
            axialParametersDic["L"] = AxialOverviewImgIdList;
        }

        private ImageRotationViewerBorderlessControlViewModel CreateAxialViewModel(string imageId)
        {
            // Each viewer reads from the current data block's ResultPath, so this needs a
            // displayed data block.
            var viewModel = ServiceProviderFactory.Create<ImageRotationViewerBorderlessControlViewModel>(_dataBlockLoader.CurrentDisplayingDataBlock.ResultPath, imageId);
            viewModel.IsAxial = true;
            return viewModel;
        }

        private ImageRotationViewerBorderlessControlViewModel? FindViewModelByImageId(string imageId)
        {
            return Items.FirstOrDefault(viewModel => viewModel.ImageIndexSyncKey == imageId);
        }

        /// <summary>
        /// Zero to 3 viewers use one row, 4 to 8 use two, and 9 or more use three; e.g. 5 viewers
        /// give 2 rows.
        /// </summary>
        private void UpdateItemsRows()
        {
            if (Items.Count > 8)
            {
                ImageCollectionRows = 3;
            }
            else if (Items.Count > 3)
            {
                ImageCollectionRows = 2;
            }
            else
            {
                ImageCollectionRows = 1;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            Items.Clear();
            AxialOverviewImgIdList.Clear();
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }
    }
}
