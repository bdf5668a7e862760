/*
 * Builds the application's dependency-injection container on each Init and exposes it through
 * ServiceProvider, which throws until Init has run. Building also sets process-wide state:
 * QuestPDF options, the fo-dicom setup with a WinForms image manager, and the static Serilog
 * logger behind every Microsoft ILogger from the container. Services are registered mostly as
 * singletons, and then the caller's injectionActions may add or override registrations before the
 * provider is built.
 */
using System.IO;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Views.Utility;
using Rentenia.ViewModels;
using Rentenia.ViewModels.Modules;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;
using FellowOakDicom;
using FellowOakDicom.Imaging;
using System;
using System.Diagnostics;
using System.Net.Http;

namespace Rentenia.Utility.DependencyInjection
{
    public static class ServiceProviderFactory
    {
        /// <summary>
        /// The Serilog setup in Init reads this value, so a different folder must be set before
        /// Init to move the log files. The static constructor supplies a default under the user's
        /// roaming application data.
        /// </summary>
        public static string LogFolder { get; set; }

        private static IServiceProvider? _serviceProvider;

        public static IServiceProvider ServiceProvider
        {
            get
            {
                if (_serviceProvider == null)
                {
                    throw new NullReferenceException();
                }

                return _serviceProvider;
            }
        }

        static ServiceProviderFactory() {
            LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"TalroTor\Rentenia\Log");
        }

        public static void Init(Action<ServiceCollection> injectionActions)
        {
            _serviceProvider = ConfigureDependencyInjection(injectionActions);
        }

        /// <summary>
        /// The registered service, else a new instance; only registered singletons are shared.
        /// </summary>
        public static T GetOrCreate<T>() => ServiceProvider.GetServiceOrCreateInstance<T>();

        /// <summary>
        /// Always constructs a new T, taking constructor arguments from parameters first and the
        /// rest from the container. It throws if T is abstract or an argument cannot be supplied.
        /// </summary>
        public static T Create<T>(params object[] parameters) => ServiceProvider.CreateInstance<T>(parameters);

        private static IServiceProvider ConfigureDependencyInjection(Action<ServiceCollection> injectionActions)
        {
            var services = new ServiceCollection();

            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
            // The reports name fonts installed on the machine ("Source Han Sans").
            QuestPDF.Settings.UseSystemFonts = true;
            
            // Register services and configurations
            new DicomSetupBuilder()
                .RegisterServices(s => s.AddFellowOakDicom().AddImageManager<WinFormsImageManager>())
                .Build();

            // Configure Serilog
            Log.Logger = new Serilog.LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.Trace(outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}")
                .WriteTo.File(path: Path.Combine(LogFolder, "Log.txt"), fileSizeLimitBytes: 1024 * 1024 * 1024,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    rollingInterval: RollingInterval.Day, retainedFileCountLimit: 31)
                .WriteTo.File(path: Path.Combine(LogFolder, "ErrorLog.txt"), fileSizeLimitBytes: 1024 * 1024 * 1024,
                    restrictedToMinimumLevel: LogEventLevel.Error,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    rollingInterval: RollingInterval.Day, retainedFileCountLimit: 31)
                .CreateLogger();

            // Configure logging with Serilog and get the logger factory
            services.AddLogging(loggingBuilder =>
            {
                // Routes Microsoft loggers to the static Log.Logger configured above. Debug and
                // higher go to Trace and a daily Log.txt, and Error and higher also go to
                // ErrorLog.txt. Each file is capped at 1 GiB (1024 × 1024 × 1024 bytes), with 31
                // kept. dispose: true closes that logger when the provider is disposed.
                loggingBuilder.AddSerilog(dispose: true);
            });

            // Lets classes ask for a non-generic ILogger, as AesOperation and SettingsLogger do,
            // by giving them the single ILogger<object>.
            services.AddSingleton<Microsoft.Extensions.Logging.ILogger>(svc => svc.GetRequiredService<ILogger<object>>());

            // Each singleton is built on its first request and then shared for the provider's
            // lifetime.
            services.AddSingleton<IIdleTimer, IdleTimer>();
            services.AddSingleton<IWarningSystem, WarningSystem>();
            services.AddSingleton<IVersionUpdateManager, VersionUpdateManager>();
            services.AddSingleton<IPatientInfoManager, PatientInfoManager>();
            services.AddSingleton<IRoiLegendManager, RoiLegendManager>();
            services.AddSingleton<IDataBlockLoader, DataBlockLoader>();
            services.AddSingleton<ISerialKeyManager, SerialKeyManager>();
            services.AddSingleton<IAesOperation, AesOperation>();
            services.AddSingleton<IProcessManager, ProcessManager>();
            services.AddSingleton<IServerHandler, ServerHandler>();
            services.AddSingleton<IConfigService, ConfigService>();
            services.AddSingleton<IModuleManager, ModuleManager>();
            services.AddSingleton<IModuleFactory, ModuleFactory>();
            services.AddSingleton<IRemovableDriveEventListener, RemovableDriveEventListener>();
            
            // Add HTTP client services
            services.AddHttpClient<IRenteniaHttpClient, RenteniaHttpClient>(x =>
            {
                x.Timeout = TimeSpan.FromMinutes(10);
                var uriBuilder = new UriBuilder
                {
                    Scheme = Properties.Settings.Default.ServerPort == 443 ? "https" : "http",
                    Host = Properties.Settings.Default.ServerAddress,
                    Port = Properties.Settings.Default.ServerPort
                };
                x.BaseAddress = uriBuilder.Uri;
            });
            services.AddSingleton<RenteniaHttpClientFactory>();
            
            // Add ViewModels
            services.AddSingleton<MainWindowViewModel>();
            // One axial overview for every selection of its menu item (ContentViewModel).
            services.AddSingleton<AxialOverviewControlViewModel>();
            
            // This runs after the built-in registrations, so for a type registered both here and
            // by the caller, a single resolve returns the caller's registration. A null action
            // throws here and leaves ServiceProvider unchanged.
            injectionActions.Invoke(services);

            return services.BuildServiceProvider();
        }
    }
}
