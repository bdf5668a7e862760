/*
 * Builds the report module control and, when a date picker inside it loads, recolors its calendar
 * icon with the application's MaterialDesignCheckBoxOff brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Rentenia.Views.Utility;
using MaterialDesignThemes.Wpf;

namespace Rentenia.Views.Controls;

/// <summary>
/// Interaction logic for GenerateReportModuleControl.xaml
/// </summary>
public partial class GenerateReportModuleControl
{
    public GenerateReportModuleControl()
    {
        InitializeComponent();
    }
    private void DatePicker_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not DatePicker datePicker)
            return;
        // The handler does nothing if the resource is missing or is not a solid brush, so the icon
        // keeps its themed color.
        if (Application.Current.Resources["MaterialDesignCheckBoxOff"] is not SolidColorBrush brush)
            return;
        // Find the PackIcon that corresponds to the CalendarToggleButton
        var packIcon = datePicker.FindVisualChild<PackIcon>();
        if (packIcon is not null)
        {
            packIcon.Foreground = brush;
        }
    }
}
