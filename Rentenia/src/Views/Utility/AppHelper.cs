using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Rentenia.Properties;

namespace Rentenia.Views.Utility;

/// <summary>
/// Start-up chores shared by both apps: settings upgrade, the string table, and the last-chance
/// handler for exceptions on the UI thread.
/// </summary>
public class AppHelper
{
    private const string DefaultLanguage = "zh-CN";
    private readonly ILogger _logger;
    private readonly IWarningSystem _warningSystem;

    public AppHelper(ILogger logger, IWarningSystem warningSystem)
    {
        _logger = logger;
        _warningSystem = warningSystem;
    }

    public void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        _logger.LogCritical(e.Exception, "Unhandled exception on the UI thread");
        e.Handled = true;
        _warningSystem.ShowDialog(WarningWindowKind.Error, true, "SystemCrashing");
        Application.Current.Shutdown();
    }

    /// <summary>
    /// User settings are stored per version, so after an update the previous version's values are
    /// carried over once.
    /// </summary>
    public void UpdateSettings()
    {
        if (Settings.Default.UpgradeRequired)
        {
            Settings.Default.Upgrade();
            ViewSettings.Default.Upgrade();
            Settings.Default.UpgradeRequired = false;
            Settings.Default.Save();
            ViewSettings.Default.Save();
        }

        if (!string.IsNullOrEmpty(Settings.Default.CultureInfo))
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo(Settings.Default.CultureInfo);
        }
    }

    /// <summary>
    /// Puts the string table of Settings.Language into the application resources, where
    /// TryFindResource finds it.
    /// </summary>
    public void LoadStrings()
    {
        var language = ViewUtility.LanguageList.Any(l => l.Language == Settings.Default.Language)
            ? Settings.Default.Language
            : DefaultLanguage;
        Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
        {
            Source = new Uri($"pack://application:,,,/Rentenia;component/Resources/Strings/{language}.xaml")
        });
    }
}
