using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Models.Data;

namespace Rentenia.ViewModels;

/// <summary>
/// One location a ROI lies in, shown as a volume or a percentage according to DisplayMode; the
/// sub-locations show when the ROI is unfolded.
/// </summary>
public class RoiLocationDataViewModel : ObservableObject
{
    private RoiLocationDisplayMode _displayMode;

    public RoiLocationDataViewModel(LocationData data)
    {
        Name = data.Name;
        Volume = data.Volume;
        Percentage = data.Percentage;
        RegionPercentage = data.RegionPercentage;
        Weight = data.Weight ?? 0;
        SubLocations = (data.SubLocations ?? []).Select(location => new RoiLocationDataViewModel(location)).ToList();
    }

    public string Name { get; }

    /// <summary>
    /// Millilitres of the ROI in this location.
    /// </summary>
    public float Volume { get; }

    /// <summary>
    /// Percent of the ROI that lies in this location.
    /// </summary>
    public float Percentage { get; }

    /// <summary>
    /// Percent of the location that the ROI covers.
    /// </summary>
    public float? RegionPercentage { get; }

    /// <summary>
    /// Points the location takes off a score such as ASPECTS; 0 when the JSON gives none.
    /// </summary>
    public int Weight { get; }

    public List<RoiLocationDataViewModel> SubLocations { get; }

    public RoiLocationDisplayMode DisplayMode
    {
        get => _displayMode;
        set
        {
            if (!SetProperty(ref _displayMode, value)) return;
            OnPropertyChanged(nameof(DisplayValue));
            foreach (var location in SubLocations)
                location.DisplayMode = value;
        }
    }

    public string DisplayValue => DisplayMode switch
    {
        RoiLocationDisplayMode.RoiPercentage => $"{Percentage:F1}%",
        RoiLocationDisplayMode.RegionPercentage => RegionPercentage is { } percentage ? $"{percentage:F1}%" : "-",
        _ => $"{Volume:F2} ml"
    };
}
