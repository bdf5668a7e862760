/*
 * Code-behind for a user control whose constructor does nothing beyond building its XAML-defined
 * component tree.
 */
using System.Windows;
using System.Windows.Controls;
using Rentenia.Models;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;
using Pen = System.Windows.Media.Pen;

namespace Rentenia.Views.Controls;

public partial class RoiPieControl : System.Windows.Controls.UserControl
{
    public RoiPieControl()
    {
        InitializeComponent();
    }
}
