/*
 * Code-behind for a user control whose constructor only builds its XAML-defined component tree.
 */
using Rentenia.Models;

namespace Rentenia.Views.Controls;

public partial class ColorHorizontalBarControl : System.Windows.Controls.UserControl
{
    public ColorHorizontalBarControl()
    {
        InitializeComponent();
    }
}
