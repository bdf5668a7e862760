/*
 * A title bar control that minimizes, maximizes, restores and closes whichever window hosts it,
 * found each time through Window.GetWindow. Maximizing does not use WindowState.Maximized; it
 * resizes the window to fill SystemParameters.WorkArea, and WindowIsMaximized records that state
 * so the maximize button can toggle. For MainWindow only, the bounds before maximizing and the
 * maximized flag are saved in ViewSettings.Default, and RestoreWindow reads them back. Other
 * windows are restored to their DesiredSize and centred. The host window calls
 * TryManuallyExitMaximizedMode from its SizeChanged handler, so that resizing away from the
 * work-area size clears the flag.
 */
using System.Windows;
using System.Windows.Controls;
using Rentenia.Properties;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Rentenia.Views.Controls;

/// <summary>
/// A custom-made titlebar used by the entire application.
/// </summary>
public partial class MaterialTitleBar
{
    /// <summary>
    /// Resolved in the constructor from ServiceProviderFactory.ServiceProvider, so that provider is
    /// read whenever a title bar is constructed.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// Tracks this control's own work-area fill, not the window's WindowState. It starts false, so
    /// the first click on the maximize button always maximizes.
    /// </summary>
    public static readonly DependencyProperty WindowIsMaximizedProperty = DependencyProperty.Register(nameof(WindowIsMaximized),
        typeof(bool), typeof(MaterialTitleBar));

    // Dependency properties, so a value the parent's XAML sets after construction reaches the
    // buttons' bindings.
    public static readonly DependencyProperty MinimizeButtonVisibilityProperty = DependencyProperty.Register(
        nameof(MinimizeButtonVisibility), typeof(Visibility), typeof(MaterialTitleBar));

    public static readonly DependencyProperty MaximizeButtonVisibilityProperty = DependencyProperty.Register(
        nameof(MaximizeButtonVisibility), typeof(Visibility), typeof(MaterialTitleBar));

    public Visibility MinimizeButtonVisibility
    {
        get => (Visibility)GetValue(MinimizeButtonVisibilityProperty);
        set => SetValue(MinimizeButtonVisibilityProperty, value);
    }

    public Visibility MaximizeButtonVisibility
    {
        get => (Visibility)GetValue(MaximizeButtonVisibilityProperty);
        set => SetValue(MaximizeButtonVisibilityProperty, value);
    }

    public bool WindowIsMaximized
    {
        get => (bool)GetValue(WindowIsMaximizedProperty);
        set => SetValue(WindowIsMaximizedProperty, value);
    }

    public MaterialTitleBar()
    {
        InitializeComponent();
        DataContext = this; // make bindings easy in design
        _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger>(ServiceProviderFactory.ServiceProvider);
    }

    private void MinimizeButtonClick(object sender, RoutedEventArgs e)
    {
        _logger.LogInformation("Minimizing window");
        // GetWindow returns null when the control is not inside a window, and then the click does
        // nothing.
        var window = Window.GetWindow(this);
        if (window is null)
            return;

        window.WindowState = WindowState.Minimized;
    }
    
    private void MaximizeButtonClick(object sender, RoutedEventArgs e)
    {
        _logger.LogInformation("Maximize button clicked");
        var window = Window.GetWindow(this);
        if (window is null)
            return;

        // Toggles on the recorded flag rather than on the window's size.
        if (WindowIsMaximized) RestoreWindow(window);
        else MaximizeWindow(window);
    }

    private void MaximizeWindow(Window window)
    {
        _logger.LogInformation("Maximizing window");
        WindowIsMaximized = true;
        // The restore bounds are saved before the resize below. In the reverse order they would
        // hold the work-area size, and restoring would not shrink the window.
        if (window is MainWindow)
        {
            ViewSettings.Default.MainWindowIsMaximized = true;
            ViewSettings.Default.MainWindowRestoreHeight = window.Height;
            ViewSettings.Default.MainWindowRestoreWidth = window.Width;
            ViewSettings.Default.MainWindowRestoreTop = window.Top;
            ViewSettings.Default.MainWindowRestoreLeft = window.Left;
        }
        window.Width = SystemParameters.WorkArea.Width;
        window.Height = SystemParameters.WorkArea.Height;
        window.Left = SystemParameters.WorkArea.Left;
        window.Top = SystemParameters.WorkArea.Top;
    }

    private void RestoreWindow(Window window)
    {
        _logger.LogInformation("Restoring window");
        WindowIsMaximized = false;
        // Puts the window in the normal state, such as after a minimize, before the explicit
        // bounds below are applied.
        window.WindowState = WindowState.Normal;
        if (window is MainWindow)
        {
            ViewSettings.Default.MainWindowIsMaximized = false;
            window.Width = ViewSettings.Default.MainWindowRestoreWidth;
            window.Height = ViewSettings.Default.MainWindowRestoreHeight;
            window.Left = ViewSettings.Default.MainWindowRestoreLeft;
            window.Top = ViewSettings.Default.MainWindowRestoreTop;
        }
        else
        {
            // DesiredSize comes from the window's last layout measure, so non-main windows return
            // to their content size rather than to their earlier bounds.
            window.Width = window.DesiredSize.Width;
            window.Height = window.DesiredSize.Height;
            // Centres the window in the work area. For example, a 1920x1040 work area at the
            // screen's corner and an 800x600 desired size give Left 560 and Top 220.
            window.Left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - window.DesiredSize.Width) / 2;
            window.Top = SystemParameters.WorkArea.Top + (SystemParameters.WorkArea.Height - window.DesiredSize.Height) / 2;
        }
    }

    public void TryManuallyExitMaximizedMode(Window window, SizeChangedEventArgs e)
    {
        // Clears the flag only when the size before the change exactly equals the work area. For
        // example, with a 1920x1040 work area, a change from 1920x1040 to 1900x1040 clears it,
        // while any change from another size returns here.
        if (e.PreviousSize != SystemParameters.WorkArea.Size)
            return;
        
        WindowIsMaximized = false;
        if (window is MainWindow)
            ViewSettings.Default.MainWindowIsMaximized = false;
    }
    
    private void CloseButtonClick(object sender, RoutedEventArgs e)
    {
        // The window is looked up again for the log, and the null-conditional close leaves a
        // window-less control doing nothing.
        _logger.LogInformation("Closing {current}", Window.GetWindow(this));
        Window.GetWindow(this)?.Close();
    }
}
