/*
 * Code-behind for a mosaic image group view: checking a toggle button hands its bound
 * MosaicImageData to the group view model as the selected image.
 */
using System.Windows.Controls;
using Rentenia.Models.Data;
using Rentenia.ViewModels;
using Rentenia.Views.Utility;

namespace Rentenia.Views.Controls;

public partial class MosaicImageGroupControl
{
    public MosaicImageGroupControl()
    {
        InitializeComponent();
    }

    private void ToggleButtonOnChecked(object sender, System.Windows.RoutedEventArgs e)
    {
        var data = ViewUtility.GetDataContextFromSender<MosaicImageData>(sender);
        // Checks with no bound data, or a DataContext of another type, are ignored.
        if (data == null) return;

        if (DataContext is not MosaicImageGroupControlViewModel viewModel) return;

        // Select new mosaic image
        viewModel.SetSelectedMosaicImage(data);
    }
}
