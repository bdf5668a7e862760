/*
 * Builds and wires the child view models of one analysis screen: two atlas rotation viewers, a
 * group of three perfusion grids, six ROI summaries in left/right pairs and a mosaic image group.
 * Each child is created through the global service provider, given its load path and ids, then
 * handed to the shared data block loader before the loader's Init call. After construction the
 * class reacts to two messenger events by moving the ROI tab selection. It also assembles the
 * report module tree from the same children.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace IxmeZo.ViewModels;

/// <summary>
/// Implements IRecipient for two message types, so the RegisterAll call in the constructor
/// subscribes both Receive overloads.
/// </summary>
public class IxmeZoControlViewModel : ObservableRecipient, IRenteniaControlViewModel, IRecipient<DataLoadedMessage>, IRecipient<PerfusionDataGridChangeParameterMessage>
{
    public IxmeZoControlViewModel(IDataBlockLoader dataBlockLoader)
    {
        // RegisterAll subscribes this instance to every IRecipient<T> it implements, and the weak
        // messenger holds it only by a weak reference.
        WeakReferenceMessenger.Default.RegisterAll(this);

        this.DataBlockLoader = dataBlockLoader;

        // ActivatorUtilities constructs a new instance on each call and fills its constructor
        // parameters from the service provider, so every child here is a separate object.
        this.BrainLobesImageRotationViewerControlViewModel = ActivatorUtilities.CreateInstance<ImageRotationViewerControlViewModel>(ServiceProviderFactory.ServiceProvider);
        // TryFindResource returns null for a missing key, so DisplayName may end up null, which
        // the nullable cast allows.
        this.BrainLobesImageRotationViewerControlViewModel.DisplayName = (string?)Application.Current.TryFindResource("BrainLobesRotationViewerName");
        // The mask folder sits under a folder named like AtlasId, so keep the two in step when
        // renaming an atlas.
        this.BrainLobesImageRotationViewerControlViewModel.AtlasMaskLoadPath = "atlas\\AnImage_BrainLobes\\mask";
        this.BrainLobesImageRotationViewerControlViewModel.StructLoadPath = "structure";
        this.BrainLobesImageRotationViewerControlViewModel.StructDataType = ImageRotationViewerDataType.PlainImage;
        this.BrainLobesImageRotationViewerControlViewModel.AtlasId = "AnImage_BrainLobes";
        // Both rotation viewers use the same sync key, which is also their StructLoadPath value.
        this.BrainLobesImageRotationViewerControlViewModel.ImageIndexSyncKey = "structure";

        // Every child is registered with the loader before the single Init call at the end of the
        // constructor.
        dataBlockLoader.AddViewModel(this.BrainLobesImageRotationViewerControlViewModel);

        this.LimbicSystemImageRotationViewerControlViewModel = ActivatorUtilities.CreateInstance<ImageRotationViewerControlViewModel>(ServiceProviderFactory.ServiceProvider);
        this.LimbicSystemImageRotationViewerControlViewModel.DisplayName = (string?)Application.Current.TryFindResource("LimbicSystemRotationViewerName");
        this.LimbicSystemImageRotationViewerControlViewModel.AtlasMaskLoadPath = "atlas\\LimbicSystem\\mask";
        this.LimbicSystemImageRotationViewerControlViewModel.StructLoadPath = "structure";
        this.LimbicSystemImageRotationViewerControlViewModel.StructDataType = ImageRotationViewerDataType.PlainImage;
        this.LimbicSystemImageRotationViewerControlViewModel.AtlasId = "LimbicSystem";
        this.LimbicSystemImageRotationViewerControlViewModel.ImageIndexSyncKey = "structure";

        dataBlockLoader.AddViewModel(this.LimbicSystemImageRotationViewerControlViewModel);

        // The three grids are never passed to the loader themselves; only the group that holds
        // them is registered.
        var cerebrumCerebellumPerfusionDataGridViewModel = ActivatorUtilities.CreateInstance<PerfusionDataGridControlViewModel>(ServiceProviderFactory.ServiceProvider);
        cerebrumCerebellumPerfusionDataGridViewModel.LoadPath = System.IO.Path.Combine("atlas", "AnImage_CerebrumCerebellum");
        cerebrumCerebellumPerfusionDataGridViewModel.GridTabName = (string?)Application.Current.TryFindResource("CerebrumCerebellumPerfusionDataGridName");

        var brainLobesPerfusionDataGridViewModel = ActivatorUtilities.CreateInstance<PerfusionDataGridControlViewModel>(ServiceProviderFactory.ServiceProvider);
        brainLobesPerfusionDataGridViewModel.LoadPath = System.IO.Path.Combine("atlas", "AnImage_BrainLobes");
        brainLobesPerfusionDataGridViewModel.GridTabName = (string?)Application.Current.TryFindResource("BrainLobesPerfusionDataGridName");

        var limbicSystemPerfusionDataGridViewModel = ActivatorUtilities.CreateInstance<PerfusionDataGridControlViewModel>(ServiceProviderFactory.ServiceProvider);
        limbicSystemPerfusionDataGridViewModel.LoadPath = System.IO.Path.Combine("atlas", "LimbicSystem");
        limbicSystemPerfusionDataGridViewModel.GridTabName = (string?)Application.Current.TryFindResource("LimbicSystemPerfusionDataGridName");


        // Grid order in the group follows the Add calls: cerebrum/cerebellum, brain lobes, limbic
        // system.
        this.PerfusionDataGridGroupViewModel = ActivatorUtilities.CreateInstance<PerfusionDataGridGroupControlViewModel>(ServiceProviderFactory.ServiceProvider);
        this.PerfusionDataGridGroupViewModel.PerfusionDataGridViewModelCollection.Add(cerebrumCerebellumPerfusionDataGridViewModel);
        this.PerfusionDataGridGroupViewModel.PerfusionDataGridViewModelCollection.Add(brainLobesPerfusionDataGridViewModel);
        this.PerfusionDataGridGroupViewModel.PerfusionDataGridViewModelCollection.Add(limbicSystemPerfusionDataGridViewModel);

        dataBlockLoader.AddViewModel(this.PerfusionDataGridGroupViewModel);

        // The six ROI summaries form three left/right pairs, one pair per RoiTabId.
        // GenerateReportModuleGroups joins each pair's report lists, left first.
        this.LeftAnteriorRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<RoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
        this.LeftAnteriorRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "cbf_location_l.json");
        this.LeftAnteriorRoiSummaryControlViewModel.RoiTabId = "cbf";

        dataBlockLoader.AddViewModel(this.LeftAnteriorRoiSummaryControlViewModel);

        this.RightAnteriorRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<RoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
        this.RightAnteriorRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "cbf_location_r.json");
        this.RightAnteriorRoiSummaryControlViewModel.RoiTabId = "cbf";

        dataBlockLoader.AddViewModel(this.RightAnteriorRoiSummaryControlViewModel);

        this.LeftAttRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<RoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
        this.LeftAttRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "att_location_l.json");
        this.LeftAttRoiSummaryControlViewModel.RoiTabId = "att";

        dataBlockLoader.AddViewModel(this.LeftAttRoiSummaryControlViewModel);

        this.RightAttRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<RoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
        this.RightAttRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "att_location_r.json");
        this.RightAttRoiSummaryControlViewModel.RoiTabId = "att";

        dataBlockLoader.AddViewModel(this.RightAttRoiSummaryControlViewModel);
        
        this.LeftAcbvRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<RoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
        this.LeftAcbvRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "acbv_location_l.json");
        this.LeftAcbvRoiSummaryControlViewModel.RoiTabId = "acbv";

        dataBlockLoader.AddViewModel(this.LeftAcbvRoiSummaryControlViewModel);

        this.RightAcbvRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<RoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
        this.RightAcbvRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "acbv_location_r.json");
        this.RightAcbvRoiSummaryControlViewModel.RoiTabId = "acbv";

        dataBlockLoader.AddViewModel(this.RightAcbvRoiSummaryControlViewModel);

        // The mosaic group is the only child registered through AddDeferredLoadingModuleViewModel
        // instead of AddViewModel.
        this.MosaicImageGroupViewModel = ActivatorUtilities.CreateInstance<MosaicImageGroupControlViewModel>(ServiceProviderFactory.ServiceProvider);

        dataBlockLoader.AddDeferredLoadingModuleViewModel(this.MosaicImageGroupViewModel);

        // Init runs once, after all children have been added.
        dataBlockLoader.Init();

        // This is a static map, so it is shared by every RoiSummaryControlViewModel instance and
        // replaced each time this constructor runs. Index 0 has no entry here; it is the index
        // chosen by the PerfusionDataGridChangeParameterMessage handler.
        RoiSummaryControlViewModel.RoiTabIdToTabIndexDictionary = new()
        {
            { "cbf", 1 },
            { "att", 2 },
            { "acbv", 3 }
        };
    }

    public ImageRotationViewerControlViewModel BrainLobesImageRotationViewerControlViewModel { get; }

    public ImageRotationViewerControlViewModel LimbicSystemImageRotationViewerControlViewModel { get; }

    public PerfusionDataGridGroupControlViewModel PerfusionDataGridGroupViewModel { get; }

    public RoiSummaryControlViewModel LeftAnteriorRoiSummaryControlViewModel { get; }

    public RoiSummaryControlViewModel RightAnteriorRoiSummaryControlViewModel { get; }

    public RoiSummaryControlViewModel LeftAttRoiSummaryControlViewModel { get; }

    public RoiSummaryControlViewModel RightAttRoiSummaryControlViewModel { get; }

    public RoiSummaryControlViewModel LeftAcbvRoiSummaryControlViewModel { get; }

    public RoiSummaryControlViewModel RightAcbvRoiSummaryControlViewModel { get; }

    public MosaicImageGroupControlViewModel MosaicImageGroupViewModel { get; }
    
    /// <summary>
    /// Starts as true until a DataLoadedMessage recomputes it from the two ATT summaries.
    /// </summary>
    private bool _attTabVisible = true;
    public bool AttTabVisible
    {
        get => _attTabVisible;
        set => SetProperty(ref _attTabVisible, value);
    }

    public IDataBlockLoader DataBlockLoader { get; }

    /// <summary>
    /// Index of the selected ROI tab. Values 1 to 3 match the cbf, att and acbv entries of the tab
    /// map.
    /// </summary>
    private int _roiTabSelectedIndex;
    public int RoiTabSelectedIndex
    {
        get => this._roiTabSelectedIndex;
        // SetProperty raises PropertyChanged only when the value differs. For example, setting 1
        // while the index is already 1 notifies nothing.
        set => SetProperty(ref this._roiTabSelectedIndex, value);
    }

    /// <summary>
    /// Returns five expander groups in a fixed order: atlas, color images, CBF, ATT, aCBV. The
    /// collections are read at call time, so the result reflects the children's current state.
    /// </summary>
    public List<ReportModuleExpanderViewModel> GenerateReportModuleGroups()
    {

        // The atlas ids match the AtlasId and load-path folder names used in the constructor, and
        // the labels reuse the grid and viewer resource keys.
        var atlasItems = new List<ReportModuleItemViewModel>
        {
            new ReportModuleItemViewModel((string)Application.Current.TryFindResource("CerebrumCerebellumPerfusionDataGridName"), "AnImage_CerebrumCerebellum", true),
            new ReportModuleItemViewModel((string)Application.Current.TryFindResource("BrainLobesRotationViewerName"), "AnImage_BrainLobes", true),
            new ReportModuleItemViewModel((string)Application.Current.TryFindResource("LimbicSystemRotationViewerName"), "LimbicSystem", true)
        };

        // Lists only the mosaic images that show a color bar, using DisplayName as both label and
        // id. If no image qualifies, this group gets an empty list.
        var colorImageItems = this.MosaicImageGroupViewModel.MosaicImageCollection
            .Where(viewModel => viewModel.UseColorBar)
            .Select(viewModel => new ReportModuleItemViewModel(viewModel.DisplayName, viewModel.DisplayName, true))
            .ToList();

        // Each ROI group holds the left summary's items followed by the right summary's items.
        return new List<ReportModuleExpanderViewModel>
        {
            new ReportModuleExpanderViewModel((string)Application.Current.TryFindResource("ReportModuleAtlas"), "regional_perfusion", atlasItems),
            new ReportModuleExpanderViewModel((string)Application.Current.TryFindResource("ReportModuleColorImage"), "param_color_img", colorImageItems),
            new ReportModuleExpanderViewModel("CBF", "cbf", this.LeftAnteriorRoiSummaryControlViewModel.GenerateReportModuleList().Concat(this.RightAnteriorRoiSummaryControlViewModel.GenerateReportModuleList())),
            new ReportModuleExpanderViewModel("ATT", "att", this.LeftAttRoiSummaryControlViewModel.GenerateReportModuleList().Concat(this.RightAttRoiSummaryControlViewModel.GenerateReportModuleList())),
            new ReportModuleExpanderViewModel("aCBV", "acbv", this.LeftAcbvRoiSummaryControlViewModel.GenerateReportModuleList().Concat(this.RightAcbvRoiSummaryControlViewModel.GenerateReportModuleList()))
        };
    }

    /// <summary>
    /// Resets the ROI tab to index 1, the cbf entry of the tab map, and broadcasts that index.
    /// </summary>
    public void Receive(DataLoadedMessage message)
    {
        this.RoiTabSelectedIndex = 1;
        // The message is sent explicitly because SetProperty stays silent when the index was
        // already 1, so recipients still hear the index in that case.
        WeakReferenceMessenger.Default.Send(new RoiTabChangedMessage(this.RoiTabSelectedIndex));

        // The ATT tab is shown if either side's ATT summary is visible; it is hidden only when
        // both are hidden.
        this.AttTabVisible = this.LeftAttRoiSummaryControlViewModel.Visible || this.RightAttRoiSummaryControlViewModel.Visible;
    }

    public void Receive(PerfusionDataGridChangeParameterMessage message)
    {

        // The boolean in the message's tuple gates the switch to tab 0; when it is false the
        // selection is left alone. Unlike the data-load handler, no RoiTabChangedMessage is sent
        // here.
        if (message.Value.Item2)
        {
            this.RoiTabSelectedIndex = 0;
        }
    }
}
