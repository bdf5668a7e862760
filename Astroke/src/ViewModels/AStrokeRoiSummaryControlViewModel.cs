/*
 * Adds two side-to-side volume ratios to the ROI summary, recomputed in UpdateDiagnosis from the
 * selected volumes of the IsC and IsP expander groups; the setters are private, so that override
 * is their only writer.
 */
using Rentenia.Models;
using Rentenia.ViewModels;
using Microsoft.Extensions.Logging;

namespace Astroke.ViewModels
{
    public class AStrokeRoiSummaryControlViewModel : RoiSummaryControlViewModel
    {
        private float _ratio1;
        private float _ratio2;
        private bool _showDiagnosis;

        public AStrokeRoiSummaryControlViewModel(ILogger logger, IRoiLegendManager roiLegendManager) : base(logger, roiLegendManager)
        {
        }

        public float Ratio1
        {
            get => _ratio1;
            private set => SetProperty(ref _ratio1, value);
        }

        public float Ratio2
        {
            get => _ratio2;
            private set => SetProperty(ref _ratio2, value);
        }

        public bool ShowDiagnosis
        {
            get => _showDiagnosis;
            private set => SetProperty(ref _showDiagnosis, value);
        }

        /// <summary>
        /// A missing group counts as volume 0. Example: pathological 30 and healthy 60 give Ratio1
        /// 0.5 and Ratio2 100*30/90 ≈ 33.3. With healthy 0, float division gives Infinity, or NaN
        /// when both are 0.
        /// </summary>
        protected override void UpdateDiagnosis()
        {
            var healthSideVolume = SelectedIsCRoiExpanderGroupViewModel?.SelectedVolume ?? 0.0f;
            var pathologicalSideVolume = SelectedIsPRoiExpanderGroupViewModel?.SelectedVolume ?? 0.0f;

            Ratio1 = pathologicalSideVolume / healthSideVolume;
            Ratio2 = 100.0f * pathologicalSideVolume / (pathologicalSideVolume + healthSideVolume);
            // Set to false on every update, so this class never turns the diagnosis display on.
            ShowDiagnosis = false;
        }

    }
}
