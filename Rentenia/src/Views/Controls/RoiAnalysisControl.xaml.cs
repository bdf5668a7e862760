/*
 * Code-behind for a user control whose constructor only builds its XAML-defined component tree.
 */
using System.Windows;
using System.Windows.Controls;
using Rentenia.ViewModels;
using GongSolutions.Wpf.DragDrop;

namespace Rentenia.Views.Controls;

public partial class RoiAnalysisControl : System.Windows.Controls.UserControl
{
    public RoiAnalysisControl()
    {
        InitializeComponent();
    }
}
