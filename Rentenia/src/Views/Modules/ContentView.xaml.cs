/*
 * Code-behind for this user control; it only builds its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rentenia.Views.Modules;

public partial class ContentView : UserControl
{
    public ContentView()
    {
        InitializeComponent();
    }
}
