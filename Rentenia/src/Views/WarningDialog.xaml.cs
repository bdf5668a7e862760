/*
 * Shows a message with a title and icon chosen by the warning kind. It reports the user's choice
 * as a dialog result only when the caller asks to wait for a response. The constructor loads the
 * XAML first, then sets the text, title and icon. Only the confirmation kind makes the cancel
 * button visible, and both buttons close the window in every case.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Rentenia.Views.Utility;
using Rentenia.Utility.DependencyInjection;
using MaterialDesignThemes.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Rentenia.Views;

/// <summary>
/// Interaction logic for WarningDialog.xaml
/// </summary>
public partial class WarningDialog
{
    /// <summary>
    /// When this is false, the buttons close the window without setting DialogResult; WPF throws if
    /// DialogResult is set on a window that was not opened with ShowDialog.
    /// </summary>
    private readonly bool _waitForResponse;
    private readonly ILogger _logger;

    public WarningDialog(WarningWindowKind kind, string message, bool waitForResponse)
    {
        _waitForResponse = waitForResponse;
        InitializeComponent();
        _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger>(ServiceProviderFactory.ServiceProvider);
        MessageTextBlock.Text = message;
        string title; 
        switch (kind)
        {
            case WarningWindowKind.Confirmation:
                // Titles are looked up by resource key; TryFindResource returns null for a missing
                // key, and the title is then null.
                title = (string) Application.Current.TryFindResource("Confirm");
                DialogIcon.Kind = PackIconKind.QuestionMarkCircleOutline;
                // Only the confirmation kind sets its own fixed RGB icon brush; the other kinds
                // keep the foreground set in the XAML.
                DialogIcon.Foreground = new SolidColorBrush(Color.FromRgb(211, 47, 47));
                CancelButton.Visibility = Visibility.Visible;
                break;
            case WarningWindowKind.Info:
                title = (string) Application.Current.TryFindResource("Info");
                DialogIcon.Kind = PackIconKind.InformationOutline;
                break;
            case WarningWindowKind.Warning:
                title = (string) Application.Current.TryFindResource("Warning");
                DialogIcon.Kind = PackIconKind.WarningOutline;
                break;
            // The default label shares the Error case, so any kind value not listed shows the
            // error title and icon.
            default:
            case WarningWindowKind.Error:
                title = (string) Application.Current.TryFindResource("Error");
                DialogIcon.Kind = PackIconKind.ErrorOutline;
                break;
        }

        Title = title;
        TitleTextBlock.Text = title;
    }

    private void ConfirmButtonClick(object sender, RoutedEventArgs e)
    {
        if (_waitForResponse)
        {
            DialogResult = true;
        }

        Close();
    }

    private void CancelButtonClick(object sender, RoutedEventArgs e)
    {
        if (_waitForResponse)
        {
            // Cancel gives false explicitly; closing the window any other way also makes
            // ShowDialog return false.
            DialogResult = false;
        }

        Close();
    }

    private void TitleBarMouseLeftButtonDown(object sender, MouseEventArgs e)
    {
        try
        {
            DragMove();
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error dragging window, sender = {sender},  event = {event}", sender, e);
        }
    }
}
