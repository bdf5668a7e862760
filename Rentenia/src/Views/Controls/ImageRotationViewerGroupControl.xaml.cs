/*
 * Only loads the XAML-defined group layout; no further code-behind logic.
 */
using System.Windows;
using Rentenia.ViewModels;

namespace Rentenia.Views.Controls;

public partial class ImageRotationViewerGroupControl
{
    public ImageRotationViewerGroupControl()
    {
        InitializeComponent();
    }
}
