using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Models.Data;
using Rentenia.ViewModels.Utility;

namespace Rentenia.ViewModels;

/// <summary>
/// One group of a ROI summary (e.g. the core or the penumbra) with its ROIs, each checked unless
/// its name is in DefaultDeselectRoiSet.
/// </summary>
public class RoiExpanderGroupControlViewModel : ObservableObject
{
    private float _selectedVolume;

    public RoiExpanderGroupControlViewModel(RoiGroup group)
    {
        Id = group.Id ?? string.Empty;
        Name = group.Name ?? string.Empty;
        FullName = group.FullName ?? string.Empty;
        Color = group.Color;
        Score = group.Score;
        // Subscribed before anyone else can, so SelectedVolume is current when others hear of a
        // check change through the same event.
        RoiViewModelCollection.PropertyChanged += (_, _) => SelectedVolume = RoiViewModelCollection.Items.Where(roi => roi.IsChecked).Sum(roi => roi.Volume);
        RoiViewModelCollection.AddRange((group.Regions ?? []).Select(roi => new RoiExpanderControlViewModel(roi, group)
        {
            IsChecked = !DefaultDeselectRoiSet.Contains(roi.Name ?? string.Empty)
        }));
    }

    /// <summary>
    /// Names of ROIs that start unchecked, in every group.
    /// </summary>
    public static ISet<string> DefaultDeselectRoiSet { get; } = new HashSet<string>();

    public string Id { get; }
    public string Name { get; }
    public string FullName { get; }
    public string? Color { get; }
    public int? Score { get; }

    public SelectableObservableCollection<RoiExpanderControlViewModel> RoiViewModelCollection { get; } = new();

    /// <summary>
    /// Millilitres of the checked ROIs.
    /// </summary>
    public float SelectedVolume
    {
        get => _selectedVolume;
        private set => SetProperty(ref _selectedVolume, value);
    }
}
