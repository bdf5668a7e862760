/*
 * Code-behind that binds the given view model and broadcasts ROI tab selection changes as
 * RoiTabChangedMessage.
 */
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using IxmeZo.ViewModels;
using Rentenia.Utility;

namespace IxmeZo.Views.Controls;

public partial class IxmeZoControl : UserControl
{
    public IxmeZoControl(object viewModel)
    {
        this.InitializeComponent();
        this.DataContext = viewModel;
    }

    private void TabSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if(sender is not TabControl tab)
        {
            return;
        }

        // Ignores selection changes raised before the control has loaded.
        if(!tab.IsLoaded)
        {
            return;
        }

        WeakReferenceMessenger.Default.Send(new RoiTabChangedMessage(tab.SelectedIndex));
    }
}
