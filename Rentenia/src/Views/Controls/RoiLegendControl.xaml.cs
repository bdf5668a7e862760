/*
 * Code-behind for the ROI legend view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Rentenia.Views.Controls;

public partial class RoiLegendControl
{
    public RoiLegendControl()
    {
        InitializeComponent();
    }
}
