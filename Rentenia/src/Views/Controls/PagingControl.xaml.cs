/*
 * Code-behind for a paging bar: the four navigation buttons each await the matching method on the
 * PagingControlViewModel in the DataContext, and the page box accepts only digits and refreshes on
 * Enter.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Rentenia.ViewModels;
using System.Windows;
using System.Text.RegularExpressions;

namespace Rentenia.Views.Controls;

/// <summary>
/// Interaction logic for PagingControl.xaml
/// </summary>
public partial class PagingControl
{
    public PagingControl()
    {
        InitializeComponent();
    }

    private async void FirstButtonClick(object sender, RoutedEventArgs e)
    {
        // Direct casts throw if DataContext is not a PagingControlViewModel.
        var dataContext = (PagingControlViewModel)DataContext;
        await dataContext.First();
    }

    private async void PreviousButtonClick(object sender, RoutedEventArgs e)
    {
        var dataContext = (PagingControlViewModel)DataContext;
        await dataContext.Previous();
    }

    private async void NextButtonClick(object sender, RoutedEventArgs e)
    {
        var dataContext = (PagingControlViewModel)DataContext;
        await dataContext.Next();
    }

    private async void LastButtonClick(object sender, RoutedEventArgs e)
    {
        var dataContext = (PagingControlViewModel)DataContext;
        await dataContext.Last();
    }

    private async void PageBoxKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        // Focus leaves the box before Refresh, so a binding that updates on lost focus has already
        // written the typed page number.
        CurrentPageTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        var vm = (PagingControlViewModel)DataContext;
        await vm.Refresh();
    }

    private void PageBoxOnPreview(object sender, TextCompositionEventArgs e)
    {
        // Typed text with any non-digit is marked handled, e.g. '7' passes while 'a' or '-' never
        // reaches the box.
        var regex = new Regex("[^0-9]+");
        e.Handled = regex.IsMatch(e.Text);
    }
}
