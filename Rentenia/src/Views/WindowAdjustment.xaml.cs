/*
 * Lets the user nudge the main window's size and position. Slider changes recompute the stored
 * main-window width, height, top and left in ViewSettings from the primary screen size plus
 * per-setting deltas. Confirm saves the settings and logs the result, Reset zeroes the deltas and
 * recomputes, and every close sends a WindowAdjustmentChangedMessage carrying false.
 */
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Properties;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Windows;

namespace Rentenia.Views
{
    /// Interaction logic for WindowAdjustment.xaml
    public partial class WindowAdjustment
    {
        private readonly ILogger _logger;

        public WindowAdjustment()
        {
            InitializeComponent();
            Closing += WindowAdjustment_Closing;
            this._logger = ServiceProviderFactory.ServiceProvider.GetServiceOrCreateInstance<ILogger>();
            // The XAML binds against the window itself.
            DataContext = this;
        }

        private void SliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            WindowAdjustment.RefreshWindowPosition();
        }

        internal static void RefreshWindowPosition()
        {
            // Example: with a 1920-wide full-screen client area and a width delta of -20,
            // MainWindowWidth becomes 1900; height also adds the caption height, and top and left
            // take their deltas directly.
            ViewSettings.Default.MainWindowWidth = SystemParameters.FullPrimaryScreenWidth + ViewSettings.Default.MainWindowWidthDelta;
            ViewSettings.Default.MainWindowHeight = SystemParameters.FullPrimaryScreenHeight + SystemParameters.WindowCaptionHeight + ViewSettings.Default.MainWindowHeightDelta;
            ViewSettings.Default.MainWindowTop = ViewSettings.Default.MainWindowTopDelta;
            ViewSettings.Default.MainWindowLeft = ViewSettings.Default.MainWindowLeftDelta;
        }

        private static void WindowAdjustment_Closing(object? sender, CancelEventArgs e)
        {
            // Sent on every close, whether it follows Confirm or not.
            WeakReferenceMessenger.Default.Send(new WindowAdjustmentChangedMessage(false));
        }

        private void ConfirmButtonClick(object sender, RoutedEventArgs e)
        {
            // The settings are persisted only here; closing another way leaves the recomputed
            // values changed in memory but unsaved.
            ViewSettings.Default.Save();
            this._logger.LogInformation($"App location:{ViewSettings.Default.MainWindowTop}*{ViewSettings.Default.MainWindowLeft}");
            this._logger.LogInformation($"App size:{ViewSettings.Default.MainWindowWidth}*{ViewSettings.Default.MainWindowHeight}");
            this.Close();
        }

        private void ResetButtonClick(object sender, RoutedEventArgs e)
        {
            ViewSettings.Default.MainWindowWidthDelta = 0;
            ViewSettings.Default.MainWindowHeightDelta = 0;
            ViewSettings.Default.MainWindowLeftDelta = 0;
            ViewSettings.Default.MainWindowTopDelta = 0;
            // Recomputing at once returns the stored size to the full primary screen and the
            // position to the origin.
            WindowAdjustment.RefreshWindowPosition();
        }
    }
}
