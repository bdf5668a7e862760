/*
 * Shows a document from a URL in a draggable window using a WebView2 control. Once the window's
 * content has rendered, it creates a WebView2 environment with its user data in the configured
 * temp folder and initializes the control with it. Only then does it set the source. If
 * initialization succeeds, a handler hides most PDF toolbar items and turns off browser extras,
 * leaving zoom available.
 */
using Rentenia.Models.Data;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using System;
using System.Windows.Input;

namespace Rentenia.Views;

/// <summary>
/// DocumentViewer.xaml.cs
/// </summary>
public partial class DocumentViewer
{
    private readonly ILogger _logger;
    private readonly string _fileUrl;
    
    public DocumentViewer(string fileUrl)
    {
        InitializeComponent();
        _fileUrl = fileUrl;
        _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger>(ServiceProviderFactory.ServiceProvider);
        // The handler is attached in the constructor, so it is in place before OnContentRendered
        // starts initialization.
        WebView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
    }

    protected override async void OnContentRendered(EventArgs e)
    {
        try
        {
            var env = await CoreWebView2Environment.CreateAsync("", ServiceConfigurations.TempFolder);
            await WebView.EnsureCoreWebView2Async(env);
            // The source is set only after initialization with the custom environment. Setting it
            // earlier would start initialization with the default environment instead.
            WebView.Source = new Uri(_fileUrl);
        }
        catch (Exception exception)
        {
            // Any failure in the three steps is logged by message only, and the window stays open
            // without content.
            _logger.LogError(exception.Message);
        }
    }

    private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        // If initialization failed, the settings below stay at their defaults.
        if (!e.IsSuccess)
        {
            return;
        }

        WebView.CoreWebView2.Settings.HiddenPdfToolbarItems =
            CoreWebView2PdfToolbarItems.Save
            | CoreWebView2PdfToolbarItems.Print
            | CoreWebView2PdfToolbarItems.SaveAs
            | CoreWebView2PdfToolbarItems.Rotate
            | CoreWebView2PdfToolbarItems.PageLayout
            | CoreWebView2PdfToolbarItems.PageSelector
            | CoreWebView2PdfToolbarItems.FullScreen
            | CoreWebView2PdfToolbarItems.MoreSettings;
        WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
        WebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
        WebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
        WebView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
        WebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
        WebView.CoreWebView2.Settings.IsZoomControlEnabled = true;
    }

    private void TitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
}
