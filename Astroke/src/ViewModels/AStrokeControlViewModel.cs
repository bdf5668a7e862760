/*
 * Builds and wires every child view model of the stroke analysis screen: each rotation viewer,
 * perfusion grid group, ROI summary and the mosaic group is created through the shared service
 * provider, given its load path and tab id, and handed to the injected IDataBlockLoader before
 * Init is called. Later updates arrive only through the default messenger. A DataLoadedMessage
 * selects the CBF ROI tab and decides whether the ATT tab stays visible. A grid parameter change
 * whose flag is set jumps back to tab 0. GenerateReportModuleGroups reads the same child view
 * models again to build the report sections.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using Application = System.Windows.Application;

namespace Astroke.ViewModels
{
    /// <summary>
    /// The two IRecipient interfaces only take effect because the constructor calls RegisterAll;
    /// without that call neither Receive method is ever invoked.
    /// </summary>
    public class AStrokeControlViewModel: ObservableRecipient, 
                                          IRenteniaControlViewModel,
                                          IRecipient<DataLoadedMessage>,
                                          IRecipient<PerfusionDataGridChangeParameterMessage>
    {
        /// <summary>
        /// Starts true so the ATT tab is shown until the first DataLoadedMessage decides from the
        /// two ATT summaries' Visible flags.
        /// </summary>
        private bool _attTabVisible = true;
        /// <summary>
        /// Index into the ROI tab control: 0 is chosen after a flagged grid parameter change, and 1
        /// to 6 follow RoiTabIdToTabIndexDictionary.
        /// </summary>
        private int _roiTabSelectedIndex;

        public ImageRotationViewerControlViewModel ArterialTerritoriesImageRotationViewerControlViewModel { get; }

        public ImageRotationViewerControlViewModel AspectsImageRotationViewerControlViewModel { get; }

        /// <summary>
        /// Holds the three perfusion grids; only this group is passed to the loader, so the grids
        /// are reached through it and not registered on their own.
        /// </summary>
        public PerfusionDataGridGroupControlViewModel PerfusionDataGridGroupViewModel { get; }


        /// <summary>
        /// Left and right read cbf_location_l.json and cbf_location_r.json and share RoiTabId
        /// "cbf"; the report lists the left modules before the right ones.
        /// </summary>
        public AStrokeRoiSummaryControlViewModel LeftAStrokeRoiSummaryControlViewModel { get; }

        public AStrokeRoiSummaryControlViewModel RightAStrokeRoiSummaryControlViewModel { get; }

        public RoiSummaryControlViewModel LeftRestrictedDiffusionRoiSummaryControlViewModel { get; }

        public RoiSummaryControlViewModel RightRestrictedDiffusionRoiSummaryControlViewModel { get; }

        public RoiSummaryControlViewModel LeftAttRoiSummaryControlViewModel { get; }

        public RoiSummaryControlViewModel RightAttRoiSummaryControlViewModel { get; }

        public RoiSummaryControlViewModel LeftAcbvRoiSummaryControlViewModel { get; }

        public RoiSummaryControlViewModel RightAcbvRoiSummaryControlViewModel { get; }


        public AspectsScoreRoiSummaryControlViewModel LeftAnteriorAspectsScoreRoiSummaryControlViewModel { get; }

        public AspectsScoreRoiSummaryControlViewModel RightAnteriorAspectsScoreRoiSummaryControlViewModel { get; }

        /// <summary>
        /// A single summary with IsTwoSided set, so unlike the anterior pair it has no right-hand
        /// counterpart in the report.
        /// </summary>
        public AspectsScoreRoiSummaryControlViewModel PosteriorAspectsScoreRoiSummaryControlViewModel { get; }

        /// <summary>
        /// Registered with AddDeferredLoadingModuleViewModel rather than AddViewModel, unlike every
        /// other child.
        /// </summary>
        public MosaicImageGroupControlViewModel MosaicImageGroupViewModel { get; }

        public bool AttTabVisible
        {
            get => _attTabVisible;
            set => SetProperty(ref _attTabVisible, value);
        }

        public IDataBlockLoader DataBlockLoader { get; }

        public int RoiTabSelectedIndex
        {
            get => _roiTabSelectedIndex;
            set => SetProperty(ref _roiTabSelectedIndex, value);
        }

        /// <summary>
        /// Order matters here: messenger registration comes first, every child is registered with
        /// the loader before Init, and the static tab dictionary is assigned last. The two static
        /// members touched here, DefaultDeselectRoiSet and RoiTabIdToTabIndexDictionary, are
        /// reached through their types, so each construction changes state shared beyond this
        /// instance.
        /// </summary>
        public AStrokeControlViewModel(IDataBlockLoader dataBlockLoader)
        {
            //NOTE: 非常重要
            WeakReferenceMessenger.Default.RegisterAll(this);

            DataBlockLoader = dataBlockLoader;

            // The two rotation viewers differ only in display name, atlas mask path and AtlasId.
            // Both read the same "structure" data as PlainImage and share "structure" as their
            // ImageIndexSyncKey, so their slice indices stay in step.
            ArterialTerritoriesImageRotationViewerControlViewModel = ActivatorUtilities.CreateInstance<ImageRotationViewerControlViewModel>(ServiceProviderFactory.ServiceProvider);
            // TryFindResource returns null when the key is missing, and the string cast then gives
            // a null display name instead of throwing.
            ArterialTerritoriesImageRotationViewerControlViewModel.DisplayName = (string)Application.Current.TryFindResource("ArterialTerritoriesRotationViewerName");
            ArterialTerritoriesImageRotationViewerControlViewModel.AtlasMaskLoadPath = @"atlas\AnImage_ArterialTerritories\mask";
            ArterialTerritoriesImageRotationViewerControlViewModel.StructLoadPath = @"structure";
            ArterialTerritoriesImageRotationViewerControlViewModel.StructDataType = ImageRotationViewerDataType.PlainImage;
            // The AtlasId strings here are the same ones used as keys for the atlas report items
            // in GenerateReportModuleGroups, so renaming one without the other makes them differ.
            ArterialTerritoriesImageRotationViewerControlViewModel.AtlasId = @"AnImage_ArterialTerritories";
            ArterialTerritoriesImageRotationViewerControlViewModel.ImageIndexSyncKey = @"structure";
            // The viewer is fully configured before it is handed to the loader, so the loader sees
            // the final paths and ids.
            dataBlockLoader.AddViewModel(ArterialTerritoriesImageRotationViewerControlViewModel);

            AspectsImageRotationViewerControlViewModel = ActivatorUtilities.CreateInstance<ImageRotationViewerControlViewModel>(ServiceProviderFactory.ServiceProvider);
            AspectsImageRotationViewerControlViewModel.DisplayName = (string)Application.Current.TryFindResource("AspectsRotationViewerName");
            AspectsImageRotationViewerControlViewModel.AtlasMaskLoadPath = @"atlas\AnImage_ASPECTS\mask";
            AspectsImageRotationViewerControlViewModel.StructLoadPath = @"structure";
            AspectsImageRotationViewerControlViewModel.StructDataType = ImageRotationViewerDataType.PlainImage;
            AspectsImageRotationViewerControlViewModel.AtlasId = @"AnImage_ASPECTS";
            AspectsImageRotationViewerControlViewModel.ImageIndexSyncKey = @"structure";
            dataBlockLoader.AddViewModel(AspectsImageRotationViewerControlViewModel);

            // Grid paths are built with Path.Combine, so the separator follows the platform, for
            // example atlas\AnImage_CerebrumCerebellum on Windows; the viewers above use literal
            // backslash paths.
            PerfusionDataGridControlViewModel cerebrumCerebellumPerfusionDataGridControlViewModel = ActivatorUtilities.CreateInstance<PerfusionDataGridControlViewModel>(ServiceProviderFactory.ServiceProvider);
            cerebrumCerebellumPerfusionDataGridControlViewModel.LoadPath = System.IO.Path.Combine("atlas", "AnImage_CerebrumCerebellum");
            cerebrumCerebellumPerfusionDataGridControlViewModel.GridTabName = (string)Application.Current.TryFindResource("CerebrumCerebellumPerfusionDataGridName");

            PerfusionDataGridControlViewModel arterialTerritoriesPerfusionDataGridControlViewModel = ActivatorUtilities.CreateInstance<PerfusionDataGridControlViewModel>(ServiceProviderFactory.ServiceProvider);
            arterialTerritoriesPerfusionDataGridControlViewModel.LoadPath = System.IO.Path.Combine("atlas", "AnImage_ArterialTerritories");
            arterialTerritoriesPerfusionDataGridControlViewModel.GridTabName = (string)Application.Current.TryFindResource("ArterialTerritoriesPerfusionDataGridName");

            PerfusionDataGridControlViewModel aspectsPerfusionDataGridControlViewModel = ActivatorUtilities.CreateInstance<PerfusionDataGridControlViewModel>(ServiceProviderFactory.ServiceProvider);
            aspectsPerfusionDataGridControlViewModel.LoadPath = System.IO.Path.Combine("atlas", "AnImage_ASPECTS");
            aspectsPerfusionDataGridControlViewModel.GridTabName = (string)Application.Current.TryFindResource("AspectsPerfusionDataGridName");


            // The three grids are created first and added to the group's collection before the
            // group itself is given to the loader.
            PerfusionDataGridGroupViewModel = ActivatorUtilities.CreateInstance<PerfusionDataGridGroupControlViewModel>(ServiceProviderFactory.ServiceProvider);

            PerfusionDataGridGroupViewModel.PerfusionDataGridViewModelCollection.Add(cerebrumCerebellumPerfusionDataGridControlViewModel);
            PerfusionDataGridGroupViewModel.PerfusionDataGridViewModelCollection.Add(arterialTerritoriesPerfusionDataGridControlViewModel);
            PerfusionDataGridGroupViewModel.PerfusionDataGridViewModelCollection.Add(aspectsPerfusionDataGridControlViewModel);
            dataBlockLoader.AddViewModel(PerfusionDataGridGroupViewModel);


            // Each ROI summary follows the same steps: create through the service provider, set a
            // JSON file under "roi" as LoadPath, set a RoiTabId that must be a key of
            // RoiTabIdToTabIndexDictionary, then register with the loader.
            LeftAStrokeRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<AStrokeRoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
            LeftAStrokeRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "cbf_location_l.json");
            LeftAStrokeRoiSummaryControlViewModel.RoiTabId = "cbf";
            dataBlockLoader.AddViewModel(LeftAStrokeRoiSummaryControlViewModel);

            RightAStrokeRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<AStrokeRoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
            RightAStrokeRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "cbf_location_r.json");
            RightAStrokeRoiSummaryControlViewModel.RoiTabId = "cbf";
            dataBlockLoader.AddViewModel(RightAStrokeRoiSummaryControlViewModel);


            // DefaultDeselectRoiSet is accessed through the type, so the "背景" entry lives in
            // shared static state rather than in this view model, and each construction calls Add
            // on it again.
            RoiExpanderGroupControlViewModel.DefaultDeselectRoiSet.Add("背景");

            LeftRestrictedDiffusionRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<RoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
            LeftRestrictedDiffusionRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "restricted_diffusion_location_l.json");
            LeftRestrictedDiffusionRoiSummaryControlViewModel.RoiTabId = "restricted_diffusion";
            dataBlockLoader.AddViewModel(LeftRestrictedDiffusionRoiSummaryControlViewModel);

            RightRestrictedDiffusionRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<RoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
            RightRestrictedDiffusionRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "restricted_diffusion_location_r.json");
            RightRestrictedDiffusionRoiSummaryControlViewModel.RoiTabId = "restricted_diffusion";
            dataBlockLoader.AddViewModel(RightRestrictedDiffusionRoiSummaryControlViewModel);

            LeftAnteriorAspectsScoreRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<AspectsScoreRoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
            LeftAnteriorAspectsScoreRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "anterior_aspects_l.json");
            LeftAnteriorAspectsScoreRoiSummaryControlViewModel.RoiTabId = "anterior";
            dataBlockLoader.AddViewModel(LeftAnteriorAspectsScoreRoiSummaryControlViewModel);

            RightAnteriorAspectsScoreRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<AspectsScoreRoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
            RightAnteriorAspectsScoreRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "anterior_aspects_r.json");
            RightAnteriorAspectsScoreRoiSummaryControlViewModel.RoiTabId = "anterior";
            dataBlockLoader.AddViewModel(RightAnteriorAspectsScoreRoiSummaryControlViewModel);

            PosteriorAspectsScoreRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<AspectsScoreRoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
            PosteriorAspectsScoreRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "posterior_aspects.json");
            // Only the posterior score is two-sided; the anterior scores use separate left and
            // right files instead.
            PosteriorAspectsScoreRoiSummaryControlViewModel.IsTwoSided = true;
            PosteriorAspectsScoreRoiSummaryControlViewModel.RoiTabId = "posterior";
            dataBlockLoader.AddViewModel(PosteriorAspectsScoreRoiSummaryControlViewModel);

            LeftAttRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<RoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
            LeftAttRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "att_location_l.json");
            LeftAttRoiSummaryControlViewModel.RoiTabId = "att";
            dataBlockLoader.AddViewModel(LeftAttRoiSummaryControlViewModel);

            RightAttRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<RoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
            RightAttRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "att_location_r.json");
            RightAttRoiSummaryControlViewModel.RoiTabId = "att";
            dataBlockLoader.AddViewModel(RightAttRoiSummaryControlViewModel);

            LeftAcbvRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<RoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
            LeftAcbvRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "acbv_location_l.json");
            LeftAcbvRoiSummaryControlViewModel.RoiTabId = "acbv";
            dataBlockLoader.AddViewModel(LeftAcbvRoiSummaryControlViewModel);

            RightAcbvRoiSummaryControlViewModel = ActivatorUtilities.CreateInstance<RoiSummaryControlViewModel>(ServiceProviderFactory.ServiceProvider);
            RightAcbvRoiSummaryControlViewModel.LoadPath = System.IO.Path.Combine("roi", "acbv_location_r.json");
            RightAcbvRoiSummaryControlViewModel.RoiTabId = "acbv";
            dataBlockLoader.AddViewModel(RightAcbvRoiSummaryControlViewModel);

            MosaicImageGroupViewModel = ActivatorUtilities.CreateInstance<MosaicImageGroupControlViewModel>(ServiceProviderFactory.ServiceProvider);
            // The mosaic group is the last child registered before Init.
            dataBlockLoader.AddDeferredLoadingModuleViewModel(MosaicImageGroupViewModel);


            // Init is called once, after all children above have been registered with the loader.
            dataBlockLoader.Init();
            // Replaces the static map for all RoiSummaryControlViewModel instances; the keys are
            // the RoiTabId values set above, and values 1 to 6 are tab indices, leaving 0 for the
            // perfusion grid tab selected in the grid-change handler. The index order (att 3, acbv
            // 4, anterior 5) differs from the order the summaries are built in.
            RoiSummaryControlViewModel.RoiTabIdToTabIndexDictionary = new()
            {
                { "cbf", 1 },
                { "restricted_diffusion", 2 },
                { "att", 3 },
                { "acbv", 4 },
                { "anterior", 5 },
                { "posterior", 6 }
            };
        }

        /// <summary>
        /// Builds one expander per report section, in display order. Atlas and colour sections come
        /// first, then one section per ROI category. Section titles come from resources or fixed
        /// text, and each section has its own key, for example "anterior_aspects", which is not the
        /// RoiTabId "anterior".
        /// </summary>
        public List<ReportModuleExpanderViewModel> GenerateReportModuleGroups()
        {
            // The item keys match the AtlasId values given to the two rotation viewers in the
            // constructor.
            List<ReportModuleItemViewModel> reportModuleItemViewModelListPerfusion =
                [
                    new ReportModuleItemViewModel((string)Application.Current.TryFindResource("ArterialTerritoriesRotationViewerName"), "AnImage_ArterialTerritories"),
                    new ReportModuleItemViewModel((string) Application.Current.TryFindResource("AspectsRotationViewerName"), "AnImage_ASPECTS"),
                ];


            // Only mosaic images with UseColorBar become items, with DisplayName used as both
            // label and key; the result reflects whatever the collection holds when this is called
            // and is empty if no image uses a colour bar.
            List<ReportModuleItemViewModel> reportModuleItemViewModelListColor = MosaicImageGroupViewModel.MosaicImageCollection
                                                                   .Where(viewModel => viewModel.UseColorBar)
                                                                   .Select(viewModel => new ReportModuleItemViewModel(viewModel.DisplayName, viewModel.DisplayName)).ToList();

            // For two-sided categories the left list is concatenated before the right; the
            // posterior section takes its single summary's list alone.
            return
            [
                new ReportModuleExpanderViewModel((string)System.Windows.Application.Current.TryFindResource("ReportModuleAtlas"), "regional_perfusion", reportModuleItemViewModelListPerfusion),
                new ReportModuleExpanderViewModel((string)System.Windows.Application.Current.TryFindResource("ReportModuleColorImage"), "param_color_img", reportModuleItemViewModelListColor),

                new ReportModuleExpanderViewModel("CBF", "cbf", LeftAStrokeRoiSummaryControlViewModel.GenerateReportModuleList().Concat(RightAStrokeRoiSummaryControlViewModel.GenerateReportModuleList())),

                new ReportModuleExpanderViewModel((string)System.Windows.Application.Current.TryFindResource("RoiTabHeader2"), "restricted_diffusion", LeftRestrictedDiffusionRoiSummaryControlViewModel.GenerateReportModuleList().Concat(RightRestrictedDiffusionRoiSummaryControlViewModel.GenerateReportModuleList())),

                new ReportModuleExpanderViewModel("ATT", "att", LeftAttRoiSummaryControlViewModel.GenerateReportModuleList().Concat(RightAttRoiSummaryControlViewModel.GenerateReportModuleList())),

                new ReportModuleExpanderViewModel("aCBV", "acbv", LeftAcbvRoiSummaryControlViewModel.GenerateReportModuleList().Concat(RightAcbvRoiSummaryControlViewModel.GenerateReportModuleList())),

                new ReportModuleExpanderViewModel((string)System.Windows.Application.Current.TryFindResource("RoiTabHeader5"), "anterior_aspects", LeftAnteriorAspectsScoreRoiSummaryControlViewModel.GenerateReportModuleList().Concat(RightAnteriorAspectsScoreRoiSummaryControlViewModel.GenerateReportModuleList())),

                new ReportModuleExpanderViewModel((string)System.Windows.Application.Current.TryFindResource("RoiTabHeader6"), "posterior_aspects", PosteriorAspectsScoreRoiSummaryControlViewModel.GenerateReportModuleList())
            ];
        }

        /// <summary>
        /// Runs on each DataLoadedMessage, so the tab selection and ATT visibility are reset for
        /// every dataset loaded.
        /// </summary>
        public void Receive(DataLoadedMessage message)
        {
            // Index 1 is the "cbf" entry in RoiTabIdToTabIndexDictionary, so each load opens the
            // CBF tab.
            RoiTabSelectedIndex = 1;
            // Setting the property only raises PropertyChanged for bindings; this message also
            // tells other messenger recipients which tab index is now active.
            WeakReferenceMessenger.Default.Send(new RoiTabChangedMessage(RoiTabSelectedIndex));

            // The tab stays visible if either side's ATT summary is visible and hides only when
            // both are hidden; because this is recomputed on every load, a later dataset can show
            // it again.
            AttTabVisible = LeftAttRoiSummaryControlViewModel.Visible || RightAttRoiSummaryControlViewModel.Visible;
        }

        public void Receive(PerfusionDataGridChangeParameterMessage message)
        {
            // Value is a tuple, and only a true second item moves the selection to tab 0; this
            // path sends no RoiTabChangedMessage, unlike the data-loaded path.
            if (message.Value.Item2)
                RoiTabSelectedIndex = 0;
        }
    }
}
