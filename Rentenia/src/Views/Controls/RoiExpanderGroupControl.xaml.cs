/*
 * Code-behind for an ROI expander group view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Rentenia.Views.Controls;

public partial class RoiExpanderGroupControl
{
    public RoiExpanderGroupControl()
    {
        InitializeComponent();
    }
}
