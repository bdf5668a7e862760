/*
 * Sets up and starts the WPF application. The constructor registers two app-specific services and
 * then reads the shared service provider, so those registrations must come first. It then resolves
 * the logger and warning system, hooks the UI dispatcher's unhandled-exception handler, and loads
 * settings and strings. OnStartup allows one running instance, requires a validated serial key,
 * and then builds the main window around an AStrokeControl.
 */
using System;
using System.Threading;
using System.Windows;
using Astroke.ViewModels;
using Astroke.Views.Controls;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Models.Report.Documents;
using Rentenia.Properties;
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels;
using Rentenia.Views.Utility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Velopack;

namespace Astroke
{
    public partial class App : Application
    {
        private readonly ILogger _logger;
        private readonly IServiceProvider _serviceProvider;
        private readonly IWarningSystem _warningSystem;
        /// <summary>
        /// Kept in a field so the mutex created in OnStartup stays referenced after that method
        /// returns.
        /// </summary>
        private Mutex _mutex;

        public App()
        {
            ServiceConfigurations.AppName = "astroke";

            // Both are singletons, so every later resolution of IRenteniaControlViewModel or
            // IReportDocument returns one shared instance.
            ServiceProviderFactory.Init(sc =>
            {
                sc.AddSingleton<IRenteniaControlViewModel, AStrokeControlViewModel>();
                sc.AddSingleton<IReportDocument, ZalveniaReportDocument>();
            });

            InitializeComponent();

            _serviceProvider = ServiceProviderFactory.ServiceProvider;
            // GetServiceOrCreateInstance returns the registered service, or builds one with
            // constructor injection if none is registered.
            _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger<App>>(ServiceProviderFactory.ServiceProvider);
            _warningSystem = ActivatorUtilities.GetServiceOrCreateInstance<IWarningSystem>(ServiceProviderFactory.ServiceProvider);

            _logger.LogInformation("App Starting");

            SettingsLogger.Init();

            var appHelper = ActivatorUtilities.GetServiceOrCreateInstance<AppHelper>(ServiceProviderFactory.ServiceProvider);
            // From here on, unhandled exceptions on the UI dispatcher are passed to appHelper.
            Dispatcher.UnhandledException += appHelper.OnDispatcherUnhandledException;
            appHelper.UpdateSettings();
            appHelper.LoadStrings();
        }

        private void OnStartup(object sender, StartupEventArgs eventArgs)
        {
            // The mutex is named, so it is seen across processes. If createdNew is false, another
            // process already holds "Rentenia", so this instance reports an error and exits.
            _mutex = new Mutex(true, "Rentenia", out bool createdNew);
            if (!createdNew)
            {
                _warningSystem.ShowDialog(WarningWindowKind.Error, true, "InstanceIsRunningError");
                Current.Shutdown();
                // Returning stops the method from going on to create the main window during
                // shutdown.
                return;
            }

            // The licence gate: nothing else starts without a valid serial key. While the dialog is
            // the only window, closing it must not end the program by itself.
            if (!ActivatorUtilities.GetServiceOrCreateInstance<ISerialKeyManager>(_serviceProvider).Validate())
            {
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                if (new Rentenia.Views.ValidateSerialKeyDialog().ShowDialog() != true)
                {
                    Current.Shutdown();
                    return;
                }

                ShutdownMode = ShutdownMode.OnLastWindowClose;
                Settings.Default.Save();
            }

            // CreateInstance always builds a new window and fills its constructor from the
            // provider.
            var mainWindow = ActivatorUtilities.CreateInstance<Rentenia.Views.MainWindow>(_serviceProvider);
            mainWindow.AddMainControl(new AStrokeControl(
                ActivatorUtilities.GetServiceOrCreateInstance<IRenteniaControlViewModel>(ServiceProviderFactory.ServiceProvider)));
            MainWindow = mainWindow;
            mainWindow.Show();

            _logger.LogInformation("App Started");
        }
    }
}
