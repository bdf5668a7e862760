/*
 * Holds the state that a colour bar control binds to: visibility, gradient image, value range and
 * unit. LoadData sets the image, range and unit together, and each setter raises a change
 * notification so the bar updates.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Rentenia.ViewModels;

public class ColorBarControlViewModel : ObservableObject
{
    private bool _visible = true;

    public bool Visible
    {
        get => _visible;
        set => SetProperty(ref _visible, value);
    }

    private string _colorBarUnit = string.Empty;

    public string ColorBarUnit
    {
        get => _colorBarUnit;
        set => SetProperty(ref _colorBarUnit, value);
    }

    private float _colorBarRangeMax;

    public float ColorBarRangeMax
    {
        get => _colorBarRangeMax;
        set => SetProperty(ref _colorBarRangeMax, value);
    }

    private float _colorBarRangeMin;

    public float ColorBarRangeMin
    {
        get => _colorBarRangeMin;
        set => SetProperty(ref _colorBarRangeMin, value);
    }

    /// <summary>
    /// Pack URIs to images inside the application assembly; the perfusion image is the default.
    /// </summary>
    public const string PerfusionColorBarImage = "pack://application:,,,/Rentenia;Component/Resources/Images/orange-green.png";
    public const string BlackWhiteColorBarImage = "pack://application:,,,/Rentenia;Component/Resources/Images/black-white.png";

    private string _imagePath = PerfusionColorBarImage;

    public string ImagePath
    {
        get => _imagePath;
        set => SetProperty(ref _imagePath, value);
    }

    public ColorBarControlViewModel()
    {
    }

    /// <summary>
    /// Shows the gray or the perfusion gradient for range [min, max] with the given unit.
    /// </summary>
    public void LoadData(bool isGray, float[] range, string? unit)
    {
        ImagePath = isGray ? BlackWhiteColorBarImage : PerfusionColorBarImage;
        // range must hold at least two values, index 0 the minimum and index 1 the maximum; for
        // example, (false, {0, 100}, null) gives the perfusion image, a range of 0 to 100 and an
        // empty unit.
        ColorBarRangeMin = range[0];
        ColorBarRangeMax = range[1];
        ColorBarUnit = unit ?? string.Empty;
    }
}
