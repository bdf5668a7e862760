/*
 * Lets the user confirm a series choice for the key passed in. The constructor hands that key to a
 * new view model, binds the view model and closes the window when it requests it. Confirming
 * awaits the view model's selection and then closes the window.
 */
using System.Windows;
using System.Windows.Input;
using Rentenia.ViewModels;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Rentenia.Views;

public partial class SelectSeriesDialog
{
    private readonly ILogger _logger;
    private readonly SelectSeriesWindowViewModel _viewModel;

    public SelectSeriesDialog(string key)
    {
        _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger>(ServiceProviderFactory.ServiceProvider);
        // The key is passed as an extra constructor argument that the service provider does not
        // resolve.
        _viewModel = ActivatorUtilities.CreateInstance<SelectSeriesWindowViewModel>(ServiceProviderFactory.ServiceProvider, key);
        DataContext = _viewModel;
        
        _viewModel.OnRequestClose += (_, _) =>
        {
            Close();
        };

        InitializeComponent();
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

    private async void ConfirmButtonClick(object sender, RoutedEventArgs e)
    {
        await _viewModel.SelectSeries();
        // The window closes only after SelectSeries has completed.
        Close();
    }
}
