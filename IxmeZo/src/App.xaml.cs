/*
 * Runs the WPF application's startup: the constructor builds the dependency-injection provider,
 * resolves the logger, warning and process services, hooks UI-thread exception handling and loads
 * settings and strings. App_OnStartup then gates the run in order: a single-instance check through
 * a named mutex, serial-key validation, an optional launch of two local backend executables, and
 * finally creation and display of the main window. The provider must be initialized before any
 * service is resolved, and any failing gate shuts the application down before the main window
 * exists.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Models.Report.Documents;
using Rentenia.Properties;
using Rentenia.Utility.DependencyInjection;
using Rentenia.Views;
using Rentenia.Views.Utility;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Velopack;
using Application = System.Windows.Application;

namespace IxmeZo
{
    public partial class App : System.Windows.Application
    {
        #region Services

        /// <summary>
        /// Assigned only in the constructor, from the provider or, when a type is not registered,
        /// by constructing it through ActivatorUtilities.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IWarningSystem _warningSystem;
        private readonly IProcessManager _processManager;

        #endregion
        
        /// <summary>
        /// Kept in a field so the owned named mutex stays reachable for the whole run.
        /// </summary>
        private Mutex _mutex;

        public App()
        {
            ServiceConfigurations.AppName = "ixmezo";
            
            // Init DI Service Configurations
            ServiceProviderFactory.Init(sc => sc.AddSingleton<IReportDocument, DefaultReportDocument>());
            
            InitializeComponent();

            // The provider is initialized on the line above; resolving before that point would
            // have no provider to use.
            _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger<App>>(ServiceProviderFactory.ServiceProvider);
            _warningSystem = ActivatorUtilities.GetServiceOrCreateInstance<IWarningSystem>(ServiceProviderFactory.ServiceProvider);
            _processManager = ActivatorUtilities.GetServiceOrCreateInstance<IProcessManager>(ServiceProviderFactory.ServiceProvider);

            _logger.LogInformation($"App Starting");

            // Initialize SettingsLogger
            SettingsLogger.Init();
            
            // The logger is resolved again after SettingsLogger.Init, replacing the instance that
            // wrote "App Starting".
            _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger<App>>(ServiceProviderFactory.ServiceProvider);
            var helper = ActivatorUtilities.GetServiceOrCreateInstance<AppHelper>(ServiceProviderFactory.ServiceProvider);
            // Subscribed in the constructor, so exceptions on the UI dispatcher during startup
            // already reach the helper.
            Dispatcher.UnhandledException += helper.OnDispatcherUnhandledException;
            helper.UpdateSettings();
            helper.LoadStrings();
        }

        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            // createdNew is false when another process already holds the mutex named "Rentenia";
            // that second instance warns and exits.
            _mutex = new Mutex(true, "Rentenia", out var createdNew);
            if (!createdNew)
            {
                _warningSystem.ShowDialog(WarningWindowKind.Warning, waitForResponse: true, "InstanceIsRunningError");
                Current.Shutdown();
                return;
            }

            // The licence gate: nothing else starts without a valid serial key. While the dialog is
            // the only window, closing it must not end the program by itself.
            if (!ActivatorUtilities.GetServiceOrCreateInstance<ISerialKeyManager>(ServiceProviderFactory.ServiceProvider).Validate())
            {
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                // Only an explicit true result continues; false or null, as when the dialog is
                // closed, shuts the application down.
                if (new ValidateSerialKeyDialog().ShowDialog() != true)
                {
                    Current.Shutdown();
                    return;
                }

                ShutdownMode = ShutdownMode.OnLastWindowClose;
                // Settings are persisted only after a successful validation through the dialog.
                Settings.Default.Save();
            }

            // The paths are built from the current working directory, not the executable's folder.
            // When this file is absent, no backend is started and ServerAddress and ServerPort
            // keep their stored values.
            if (File.Exists(Path.Join(Directory.GetCurrentDirectory(),
                    "astroke_cmd", "astroke_back-sqlite", "astroke_back-sqlite.exe")))
            {
                // Start Process
                if (!_processManager.Start([
                        new ServerFileLocation("astroke_back-sqlite.exe",
                            Path.Join(Directory.GetCurrentDirectory(), "astroke_cmd",
                                "astroke_back-sqlite")),
                        new ServerFileLocation("data-storage-sqlite.exe",
                            Path.Join(Directory.GetCurrentDirectory(), "astroke_cmd",
                                "data-storage-sqlite"))
                    ]
                ))
                {
                    _warningSystem.ShowDialog(WarningWindowKind.Error, waitForResponse: true, "SystemCrashing");
                    _logger.LogError($"Cannot start process");
                    Current.Shutdown();
                    return;
                }

                // Points the client at the backend just started on loopback port 8080; these
                // values are not saved here.
                Settings.Default.ServerAddress = "127.0.0.1";
                Settings.Default.ServerPort = 8080;
            }

            // Create MainWindow instance through DI
            var mainWindow = ActivatorUtilities.CreateInstance<MainWindow>(ServiceProviderFactory.ServiceProvider);
            // InitControl runs before Show, using a pack URI into this assembly's resources.
            mainWindow.InitControl("pack://application:,,,/IxmeZo;component/Resources/Images/placeholder.png");
            MainWindow = mainWindow;
            mainWindow.Show();

            _logger.LogInformation($"App Started");
        }
    }
}
