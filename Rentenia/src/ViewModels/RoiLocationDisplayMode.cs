/*
 * Lists three ways to display ROI location values: volume, ROI percentage or region percentage.
 */
namespace Rentenia.ViewModels;

public enum RoiLocationDisplayMode
{
    Volume,
    RoiPercentage,
    RegionPercentage
}
