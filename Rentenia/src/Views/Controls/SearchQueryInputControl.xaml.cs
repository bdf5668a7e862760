/*
 * Code-behind for a search query form: the age box rejects non-digit typing, and the Search and
 * Clear buttons call the matching methods on the SearchQueryInputControlViewModel in the
 * DataContext.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rentenia.Utility;
using Rentenia.ViewModels;

namespace Rentenia.Views.Controls;

/// <summary>
/// Interaction logic for SearchQueryInputControl.xaml
/// </summary>
public partial class SearchQueryInputControl
{
    /// <summary>
    /// Instance-level debounce helper for the Search button; each
    /// SearchQueryInputControl gets its own gate.
    /// </summary>
    private readonly DebounceHelper _searchButtonDebounceHelper;

    public SearchQueryInputControl()
    {
        InitializeComponent();
        _searchButtonDebounceHelper = new DebounceHelper(TimeSpan.FromSeconds(0.5));
    }

    private void AgeInputPreview(object sender, TextCompositionEventArgs e)
    {
        // Age entry takes digits only: '4' is allowed, while 'a' or '.' is marked handled and
        // dropped.
        var regex = new Regex("[^0-9]+");
        e.Handled = regex.IsMatch(e.Text);
    }

    private void SearchButtonClick(object sender, RoutedEventArgs e)
    {
        // Only Search is gated by the 0.5 s window set in the constructor; Clear always runs.
        if (!_searchButtonDebounceHelper.TryFire()) return;
        var dataContext = (SearchQueryInputControlViewModel)DataContext;
        dataContext.Search();
    }

    private void ClearButtonClick(object sender, RoutedEventArgs e)
    {
        var dataContext = (SearchQueryInputControlViewModel)DataContext;
        dataContext.Clear();
    }
}
