using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;

namespace Rentenia.ViewModels;

/// <summary>
/// The axial overview: one viewer per image of additionalInfo.AxialOverviewImageInfoList (a folder
/// of plain images each), all on the same slice and showing the ROIs of the current tab.
/// </summary>
public class ImageRotationViewerGroupControlViewModel(IDataBlockLoader dataBlockLoader) : ObservableObject
{
    /// <summary>
    /// The key of the viewers above it: every viewer moves the ROI masks they share to its own
    /// slice, so all of them must stay on one slice.
    /// </summary>
    public const string ImageIndexSyncKey = "structure";

    public ObservableCollection<ImageRotationViewerControlViewModel> ImageRotationViewerCollection { get; } = [];

    public async Task LoadData(DataBlock dataBlock)
    {
        foreach (var viewer in ImageRotationViewerCollection)
            viewer.ClearData();
        ImageRotationViewerCollection.Clear();

        var additionalInfo = dataBlockLoader.GetSharedData<AdditionalInfoJson>("additionalInfo");
        foreach (var info in additionalInfo.AxialOverviewImageInfoList)
        {
            var viewer = ActivatorUtilities.CreateInstance<ImageRotationViewerControlViewModel>(ServiceProviderFactory.ServiceProvider);
            viewer.DisplayName = info.ImgId;
            viewer.StructLoadPath = info.FilePath;
            viewer.StructDataType = ImageRotationViewerDataType.PlainImage;
            viewer.ImageIndexSyncKey = ImageIndexSyncKey;
            viewer.Init();
            await viewer.LoadData(dataBlock);
            ImageRotationViewerCollection.Add(viewer);
        }

        // The summaries have loaded before this deferred load, so the new viewers ask for the ROI
        // lists themselves.
        WeakReferenceMessenger.Default.Send(new MaskChangedMessage());
    }
}
