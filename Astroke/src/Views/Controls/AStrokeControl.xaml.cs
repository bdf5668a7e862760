/*
 * Code-behind that takes its view model through the constructor and broadcasts tab selection
 * changes through the default weak-reference messenger.
 */
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Utility;

namespace Astroke.Views.Controls;

/// <summary>
/// Interaction logic for AStrokeControl.xaml
/// </summary>
public partial class AStrokeControl
{
    public AStrokeControl(object viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void TabSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not TabControl tabControl)
            return;
        
        // Skips selection changes raised before the control has loaded.
        if (!tabControl.IsLoaded)
            return;

        WeakReferenceMessenger.Default.Send(
            new RoiTabChangedMessage(tabControl.SelectedIndex)
        );
    }
}
