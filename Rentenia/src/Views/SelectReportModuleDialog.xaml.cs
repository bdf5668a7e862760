/*
 * Lets the user name a report, choose a PDF destination in a save dialog, and pass that path to
 * the view model to produce the report. The constructor resolves a logger and a new view model
 * from the shared service provider, binds the view model as the data context and closes the window
 * when the view model requests it. The view model is disposed when the window closes. The confirm
 * handler checks the name first, then disables the button while the save dialog and the
 * asynchronous report call run, and enables it again afterwards.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Rentenia.ViewModels;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Ookii.Dialogs.Wpf;

namespace Rentenia.Views;

/// <summary>
/// Interaction logic for SelectReportModuleDialog.xaml
/// </summary>
[SuppressMessage("Major Bug", "S1848:Objects should not be created to be dropped immediately without being used")]
[SuppressMessage("Design", "CA1515:Consider making public types internal")]
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
public partial class SelectReportModuleDialog
{
    private readonly ILogger _logger;
    private readonly SelectReportModuleWindowViewModel _viewModel;
    
    /// <summary>
    /// The filter is static and settable, so a change applies to every dialog opened after it in
    /// the process.
    /// </summary>
    public static string FilterString { get; set; } = "PDF|*.pdf";

    public SelectReportModuleDialog()
    {
        _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger>(ServiceProviderFactory.ServiceProvider);
        // CreateInstance always builds a new view model, so each window owns the instance it
        // disposes in WindowClosing.
        _viewModel = ActivatorUtilities.CreateInstance<SelectReportModuleWindowViewModel>(ServiceProviderFactory.ServiceProvider);
        DataContext = _viewModel;

        _viewModel.OnRequestClose += (_, _) =>
        {
            // The logout that asks for this may arrive on a pool thread.
            Dispatcher.Invoke(Close);
        };

        InitializeComponent();
    }

    private void WindowClosing(object sender, CancelEventArgs e)
    {
        // Every way the window closes passes through here, including a close requested by the view
        // model, so the view model's lifetime ends with the window.
        _viewModel.Dispose();
    }

    private void TitleBarMouseLeftButtonDown(object sender, MouseEventArgs e)
    {
        try
        {
            // DragMove throws when the left mouse button is not pressed, so the catch logs that
            // case and the handler does not throw.
            DragMove();
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error dragging window, sender = {sender},  event = {event}", sender, e);
        }
    }

    public async void ConfirmButtonClick(object sender, RoutedEventArgs e)
    {
        // An invalid name returns before the button is disabled, so there is nothing to restore.
        if (!_viewModel.CheckReportNameValid())
        {
            return;
        }
        
        ConfirmButton.IsEnabled = false;
        // In anonymous mode the prefix is "Anonymous", so the patient name stays out of the
        // suggested file name; with patient "A" and report "Scan", ToFileName receives "A_Scan".
        var name = _viewModel.PatientInfoManager.AnonymousMode ? "Anonymous" : _viewModel.PatientInfoManager.PatientName;
        var dialog = new VistaSaveFileDialog
        {
            OverwritePrompt = true,
            CheckFileExists = false,
            CheckPathExists = true,
            AddExtension = true,
            FileName = RenteniaUtility.ToFileName(name + "_" + _viewModel.ReportName),
            Filter = FilterString,
            DefaultExt = ".pdf"
        };
        // ShowDialog returns a nullable bool, and a null result counts as a cancel.
        if (dialog.ShowDialog() ?? false)
        {
            try
            {
                // The window closes only when the view model reports success; on false or a logged
                // exception it stays open for another try.
                var result = await _viewModel.SelectReportModule(dialog.FileName);
                if (result)
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error SelectReportModule, FileName = " + dialog.FileName);
            }
        }
        // When this setting is off, the window closes after a single attempt whatever the outcome,
        // including a cancel.
        if (!Properties.Settings.Default.ShowSelectReportModuleDialog)
        {
            Close();
        }

        // Every path that reaches this line enables the button again, so a window that stays open
        // can be used again.
        ConfirmButton.IsEnabled = true;
    }

    private void ReportNameTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        // The hint's floating scale is 1.0 while the text equals the default report name and 0.0
        // for any other text.
        var value = string.Equals(ReportName.Text, SelectReportModuleWindowViewModel.DefaultReportName) ? 1.0 : 0.0;
        ReportName.SetValue(MaterialDesignThemes.Wpf.HintAssist.FloatingScaleProperty, value);
    }
}
