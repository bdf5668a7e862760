/*
 * Code-behind for the ROI summary view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Rentenia.Views.Controls;

public partial class RoiSummaryControl
{
    public RoiSummaryControl()
    {
        InitializeComponent();
    }
}
