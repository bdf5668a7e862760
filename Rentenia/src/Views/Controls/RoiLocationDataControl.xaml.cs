/*
 * Code-behind for the ROI location data view; it only loads XAML.
 */
using System.Windows.Controls;

namespace Rentenia.Views.Controls;

public partial class RoiLocationDataControl
{
    public RoiLocationDataControl()
    {
        InitializeComponent();
    }
}
