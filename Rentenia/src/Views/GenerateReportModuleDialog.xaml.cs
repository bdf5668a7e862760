/*
 * Hosts the report dialog: it creates its view model from the service provider, loads the given
 * data block on a pool thread, and shows the resulting preview PDF in a WebView2 control once that
 * file exists. The preview button regenerates the report and reloads the browser; the export
 * button asks for a destination and runs the export behind a cancellable progress dialog. Closing
 * is cancelled when the view model's ConfirmClosing returns false, unless a logout forced the
 * close; otherwise the temporary PDF is deleted. WebView2 is initialized after the content
 * renders, and a completion handler then restricts the PDF viewer's toolbar and browser features.
 */
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Ookii.Dialogs.Wpf;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Rentenia.Views
{
    /// Interaction logic for GenerateReportModuleDialog.xaml
    /// The logout handler is registered as a delegate: an IRecipient window would join the
    /// messenger's generated registrations, whose lookup then loads WPF for every recipient.
    public partial class GenerateReportModuleDialog
    {
        private readonly ILogger _logger;

        private readonly GenerateReportModuleWindowViewModel _viewModel;

        // Confirm when closing by clicking close button for users to check whether the contents are saved already.
        private bool _showCloseConfirmation = true;

        public GenerateReportModuleDialog(DataBlock dataBlock)
        {
            // Registered first, so a logout arriving during the rest of construction or loading
            // still reaches Receive; the static lambda gets the dialog as its argument instead of
            // capturing it.
            WeakReferenceMessenger.Default.Register<GenerateReportModuleDialog, LogoutMessage>(this, static (dialog, message) => dialog.Receive(message));
            _logger = ServiceProviderFactory.ServiceProvider.GetServiceOrCreateInstance<ILogger>();
            _viewModel = ServiceProviderFactory.ServiceProvider.CreateInstance<GenerateReportModuleWindowViewModel>();
            DataContext = this._viewModel;
            Closing += GenerateReportModuleDialog_OnClosing;
            InitializeComponent();
            // Subscribed before OnContentRendered starts initialization, so the settings handler
            // cannot miss the completion event.
            this.WebView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
            // LoadData runs off the UI thread; the WebView source and progress bar are then set
            // through the dispatcher because they belong to the UI thread.
            Task.Run(async () =>
            {
                try
                {
                    await this._viewModel.LoadData(dataBlock);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // If no preview file was produced, the progress bar stays visible.
                        if (!File.Exists(this._viewModel.PreviewPdfPath))
                        {
                            return;
                        }
                        // File.Exists returns false for a null path, so the path is non-null here
                        // and the fallback only satisfies the nullable type.
                        this.WebView.Source = new Uri(this._viewModel.PreviewPdfPath ?? "");
                        this._viewModel.ShowProgressBar = false;
                    });
                }
                catch (Exception ex)
                {
                    // Load failures are only logged, which also leaves the progress bar shown.
                    this._logger.LogError(ex, "Generate report error");
                }
            });
        }

        /// <summary>
        /// The try/catch matters because an exception escaping this async void override would be
        /// raised on the dispatcher.
        /// </summary>
        protected override async void OnContentRendered(EventArgs e)
        {
            try
            {
                // The browser's user data goes under the configured temp folder.
                var env = await CoreWebView2Environment.CreateAsync("", ServiceConfigurations.TempFolder);
                await this.WebView.EnsureCoreWebView2Async(env);
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex.Message);
            }
        }

        private async void OnPreviewReport(object sender, RoutedEventArgs e)
        {
            // Without a displayed data block key there is nothing to preview.
            if (this._viewModel.DataBlockLoader.CurrentDisplayingDataBlock?.Key == null) return;
            await this._viewModel.PreviewReport();
            // Reload makes the browser read the file at its current source again once
            // PreviewReport has finished.
            this.WebView.Reload();
        }

        private async void OnGenerateReport(object sender, RoutedEventArgs e)
        {
            if (this._viewModel.DataBlockLoader.CurrentDisplayingDataBlock?.Key == null) return;
            // In anonymous mode the patient name is kept out of the suggested file name.
            var name = this._viewModel.PatientInfoManager.AnonymousMode ? "Anonymous" : this._viewModel.PatientInfoManager.PatientName;
            var vista = new VistaSaveFileDialog
            {
                CheckFileExists = false,
                CheckPathExists = true,
                AddExtension = true,
                FileName = RenteniaUtility.ToFileName(name + "_report"),
                Filter = "pdf|*.pdf",
                DefaultExt = ".pdf",
                OverwritePrompt = true
            };
            if (vista.ShowDialog() != true) return;
            var dialog = new ProgressBarDialog(true, "Importing");
            dialog.Show();
            // The export task and its cancellation token are handed to the progress dialog; with
            // ConfigureAwait(false), any code added after this await may not run on the UI thread.
            await dialog.SetTask(this._viewModel.ExportReportData(vista.FileName, dialog.CancellationToken)).ConfigureAwait(false);
        }

        private void GenerateReportModuleDialog_OnClosing(object? sender, CancelEventArgs e)
        {
            // A logout clears the flag and skips the confirmation; a cancelled close returns early
            // so the temp PDF survives while the window stays open.
            if (this._showCloseConfirmation && !this._viewModel.ConfirmClosing())
            {
                e.Cancel = true;
                return;
            }
            // Runs on every close that is not cancelled, including forced ones.
            this._viewModel.DeleteTempPdf();
        }

        public void Receive(LogoutMessage message)
        {
            // A logout may arrive on a pool thread (a 401, a password change).
            this.Dispatcher.Invoke(() =>
            {
                // Cleared before Close so the Closing handler lets the forced close proceed
                // without asking.
                this._showCloseConfirmation = false;
                this.Close();
            });
        }

        private void WebView_CoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // Nothing is configured if initialization failed.
            if (!e.IsSuccess) return;
            this.WebView.DefaultBackgroundColor = System.Drawing.Color.FromArgb(30, 42, 60);
            // Hides the save, save-as, print, rotate, layout, page selector, full-screen and
            // more-settings PDF toolbar items; together with the disabled context menus and
            // accelerator keys, the viewer is left for reading, with zoom kept on.
            this.WebView.CoreWebView2.Settings.HiddenPdfToolbarItems = CoreWebView2PdfToolbarItems.Save | CoreWebView2PdfToolbarItems.Print | CoreWebView2PdfToolbarItems.SaveAs | CoreWebView2PdfToolbarItems.Rotate | CoreWebView2PdfToolbarItems.PageLayout | CoreWebView2PdfToolbarItems.PageSelector | CoreWebView2PdfToolbarItems.FullScreen | CoreWebView2PdfToolbarItems.MoreSettings;
            this.WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            this.WebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
            this.WebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
            this.WebView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            this.WebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
            this.WebView.CoreWebView2.Settings.IsZoomControlEnabled = true;
        }
    }
}
