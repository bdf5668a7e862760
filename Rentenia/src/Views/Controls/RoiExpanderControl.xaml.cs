/*
 * Code-behind for an ROI expander: button clicks toggle display options on the
 * RoiExpanderControlViewModel in the DataContext, while the locate button broadcasts a
 * LocateRoiMessage carrying that view model instead of acting itself.
 */
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Utility;
using Rentenia.ViewModels;

namespace Rentenia.Views.Controls;

public partial class RoiExpanderControl
{
    /// <summary>
    /// Debounce helper for the "Locate ROI" button. Blocks rapid repeat clicks
    /// within 3100 ms.
    /// </summary>
    private static readonly DebounceHelper LocateRoiButtonDebounceHelper = new(System.TimeSpan.FromMilliseconds(3100));

    public RoiExpanderControl()
    {
        InitializeComponent();
    }

    private void ToggleRoiLocationDisplayModeButtonOnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // Each toggle handler does nothing when the DataContext is not an
        // RoiExpanderControlViewModel.
        if (DataContext is not RoiExpanderControlViewModel rvm) return;
        rvm.ToggleRoiLocationsDisplayMode();
    }

    private void ToggleTwoColumnModeButtonOnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (DataContext is not RoiExpanderControlViewModel rvm) return;
        rvm.ToggleTwoColumnMode();
    }

    private void ToggleUnfoldButtonOnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (DataContext is not RoiExpanderControlViewModel rvm) return;
        rvm.ToggleUnfold();
    }

    private void LocateRoiButtonOnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // The gate is tested before the DataContext check, and since the helper is static it is
        // shared by every instance of this control, so one locate click throttles locate buttons
        // on all expanders.
        if (!LocateRoiButtonDebounceHelper.TryFire()) return;

        if (DataContext is not RoiExpanderControlViewModel rvm) return;
        // Whatever recipient is registered with the default messenger does the locating.
        WeakReferenceMessenger.Default.Send(new LocateRoiMessage(rvm));
    }

    private void ShowBoundaryButtonOnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (DataContext is not RoiExpanderControlViewModel rvm) return;
        rvm.ToggleShowBoundary();
    }
}
