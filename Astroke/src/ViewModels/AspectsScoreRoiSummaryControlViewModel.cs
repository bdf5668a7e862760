/*
 * Scores the CBF-IC and ADC-IC ROI groups from 0 to 10 each time the base view model requests a
 * diagnosis update, and exposes the scores as bindable properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rentenia.Models;
using Rentenia.ViewModels;
using Microsoft.Extensions.Logging;

namespace Astroke.ViewModels;

public class AspectsScoreRoiSummaryControlViewModel(
    ILogger logger,
    IRoiLegendManager roiLegendManager)
    : RoiSummaryControlViewModel(logger, roiLegendManager)
{
    private const int MaxScore = 10;
    private const float Threshold = 100f / 3;
    private int _cbfIscScore;
    private int _adcIscScore;

    public int CbfIscScore
    {
        get => _cbfIscScore;
        private set => SetProperty(ref _cbfIscScore, value);
    }

    public int AdcIscScore
    {
        get => _adcIscScore;
        private set => SetProperty(ref _adcIscScore, value);
    }

    protected override void UpdateDiagnosis()
    {
        CbfIscScore = CalculateScores(GetSelectedRoiExpanderGroupControlViewModel("CBF-IC")?.RoiViewModelCollection.Items);
        AdcIscScore = CalculateScores(GetSelectedRoiExpanderGroupControlViewModel("ADC-IC")?.RoiViewModelCollection.Items);
    }

    private static int CalculateScores(IEnumerable<RoiExpanderControlViewModel>? roiCollection)
    {
        // If no group is selected, the score is the full 10.
        if (roiCollection is null)
            return MaxScore;
        
        // Only checked ROIs count, and their locations are pooled by name, so each name is
        // deducted at most once, using the weight of its first entry.
        var deduction = roiCollection
            .Where(roiExpanderControlViewModel => roiExpanderControlViewModel.IsChecked)
            .SelectMany(roiExpanderControlViewModel => roiExpanderControlViewModel.Locations)
            .GroupBy(
                roiLocationDataViewModel => roiLocationDataViewModel.Name,
                roiLocationDataViewModel => roiLocationDataViewModel
            )
            .Where(group => !group.Key.StartsWith("M") || group.Sum(x => x.RegionPercentage) > Threshold)
            .Sum(group => group.First().Weight);

        // Deductions above 10 clamp to 0, so 12 gives 0.
        return Math.Clamp(MaxScore - deduction, 0, MaxScore);
    }
}
