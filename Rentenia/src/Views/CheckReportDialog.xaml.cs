/*
 * Code-behind for a report dialog that creates its view model from the shared service provider,
 * makes it the data context, and closes the window when the view model raises its close request.
 * Each row button finds its report through the button's data context. It hands delete, download or
 * push to the view model by Id and logs any exception instead of letting it escape the async void
 * handler. Closing the window disposes the view model.
 */
using System;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using Rentenia.Models.Data;
using Rentenia.ViewModels;
using Ookii.Dialogs.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;


namespace Rentenia.Views
{
    public partial class CheckReportDialog
    {
        #region Fields

        private readonly ILogger _logger;

        private readonly CheckReportWindowViewModel _viewModel;

        #endregion

        #region Constructor

        public CheckReportDialog()
        {
            _viewModel = ActivatorUtilities.CreateInstance<CheckReportWindowViewModel>(ServiceProviderFactory.ServiceProvider);
            DataContext = _viewModel;
            // Dispatcher.Invoke runs Close on the window's UI thread, so the view model may raise
            // the close request from another thread.
            _viewModel.OnRequestClose += (_, _) => Dispatcher.Invoke(Close);

            InitializeComponent();
            // GetServiceOrCreateInstance uses a registered ILogger if there is one, otherwise it
            // constructs one.
            _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger>(ServiceProviderFactory.ServiceProvider);
        }

        #endregion

        #region Events

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // This runs on every close, including closes started by the view model's own close
            // request.
            _viewModel.Dispose();
        }

        private async void DeleteReportButtonClick(object sender, RoutedEventArgs e)
        {
            var data = GetDataFromSender(sender);
            // Null when the sender is not a Button or its data context is not a ReportItem, so the
            // click is ignored.
            if (data == null) return;

            try
            {
                // The await is wrapped because an exception leaving an async void handler would go
                // to the dispatcher rather than to a caller.
                await _viewModel.DeleteReport(data.Id);
            }
            catch (Exception error)
            {
                _logger.LogError(error, $"Error DeleteReport, Id = {data.Id}");
            }
        }

        private async void DownloadReportButtonClick(object sender, RoutedEventArgs e)
        {
            var data = GetDataFromSender(sender);
            if (data == null) return;

            // In anonymous mode the suggested name avoids the patient name: title "Scan" gives
            // "Anonymous_Scan" before ToFileName processes it.
            var patientName = _viewModel.PatientInfoManager.AnonymousMode ? "Anonymous" : _viewModel.PatientInfoManager.PatientName;

            var dialog = new VistaSaveFileDialog
            {
                OverwritePrompt = true,
                CheckFileExists = false,
                CheckPathExists = true,
                AddExtension = true,
                FileName = RenteniaUtility.ToFileName($"{patientName}_{data.Title}"),
                Filter = "pdf|*.pdf",
                DefaultExt = ".pdf"
            };

            // ShowDialog returns a nullable bool, so both false and null (cancelled) stop here
            // before any download.
            if (dialog.ShowDialog() != true) return;

            try
            {
                await _viewModel.DownloadReport(data.Id, dialog.FileName);
            }
            catch (Exception error)
            {
                _logger.LogError(error, $"Error DownloadReport, Id = {data.Id},  FileName = {dialog.FileName}");
            }
        }

        private async void PushReportButtonClick(object sender, RoutedEventArgs e)
        {
            var data = GetDataFromSender(sender);
            if (data == null) return;

            try
            {
                await _viewModel.PushReport(data.Id);
            }
            catch (Exception error)
            {
                _logger.LogError(error, $"Error PushReport, Id = {data.Id}");
            }
        }

        private static ReportItem? GetDataFromSender(object sender)
        {
            var button = sender as Button;
            return button?.DataContext as ReportItem;
        }

        #endregion

        #region TitleBarButtons

        private void TitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left mouse button is not
                // pressed, so it is caught and logged.
                DragMove();
            }
            catch (Exception error)
            {
                _logger.LogError(error, "Error dragging window, sender = {sender},  event = {event}", sender, e);
            }
        }

        #endregion

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            // The window does not close here; it closes only if the view model then raises
            // OnRequestClose.
            _viewModel.Cancel();
        }
    }
}
