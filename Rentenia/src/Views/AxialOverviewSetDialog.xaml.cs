/*
 * Hosts a dialog bound to a view model taken from the shared service provider, or created through
 * it when none is registered. Cancel only closes the window, while Confirm has the view model save
 * and confirm first.
 */
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;

namespace Rentenia.Views;

/// <summary>
/// Interaction logic for AxialOverviewSetDialog.xaml
/// </summary>
public partial class AxialOverviewSetDialog
{
    private readonly AxialOverviewSetControlViewModel _viewModel =
        ActivatorUtilities.GetServiceOrCreateInstance<AxialOverviewSetControlViewModel>(ServiceProviderFactory.ServiceProvider);

    public AxialOverviewSetDialog()
    {
        InitializeComponent();
        DataContext = _viewModel;
    }

    private void Cancel_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Confirm_OnClick(object sender, RoutedEventArgs e)
    {
        // Data is saved before Confirm runs, and Cancel skips both calls.
        _viewModel.SaveData();
        _viewModel.Confirm();
        Close();
    }
}
