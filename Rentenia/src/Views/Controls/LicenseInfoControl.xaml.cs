/*
 * Shows one license entry bound to its own properties and opens its link in the shell.
 */
using System.Diagnostics;
using System.Windows;
using MaterialDesignThemes.Wpf;

namespace Rentenia.Views.Controls;

public partial class LicenseInfoControl
{
    public string LicenseTitle { get; set; } = "";
    public string LicenseContent { get; set; } = "";
    public string LicenseUrl { get; set; } = "";
    
    public LicenseInfoControl()
    {
        InitializeComponent();
        // Binding to itself lets the XAML read the three plain properties, which raise no change
        // notifications.
        DataContext = this;
    }

    private void LinkButtonClick(object sender, RoutedEventArgs e)
    {
        // UseShellExecute hands the URL to the system's default handler.
        Process.Start(new ProcessStartInfo(LicenseUrl) { UseShellExecute = true }); // 使用默认浏览器打开链接
    }
}
