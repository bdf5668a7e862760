/*
 * Shows a serial key validation dialog whose view model is created new and bound before the XAML
 * loads. Confirm closes the window with a true dialog result only when the view model's Validate
 * succeeds. The copy button asks the view model to copy the hardware ID.
 */
using System.Windows;
using System.Windows.Input;
using Rentenia.ViewModels;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Rentenia.Views;

public partial class ValidateSerialKeyDialog
{
    private readonly ILogger _logger;
    private readonly ValidateSerialKeyWindowViewModel _viewModel;

    public ValidateSerialKeyDialog()
    {
        _viewModel = ActivatorUtilities.CreateInstance<ValidateSerialKeyWindowViewModel>(ServiceProviderFactory.ServiceProvider);
        DataContext = _viewModel;
        InitializeComponent();
        // The logger is resolved after InitializeComponent; it is only used by event handlers,
        // which cannot run before the constructor finishes.
        _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger>(ServiceProviderFactory.ServiceProvider);
    }
    
    private void TitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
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

    private void CopySerialKeyButtonClick(object sender, RoutedEventArgs e)
    {
        _viewModel.CopyHardwareId();
    }

    private void ConfirmButtonClick(object sender, RoutedEventArgs e)
    {
        if (!_viewModel.Validate())
        {
            return;
        }
        
        // A true DialogResult tells a ShowDialog caller that the key was accepted; closing the
        // window any other way makes ShowDialog return false.
        DialogResult = true;
        Close();
    }
}
