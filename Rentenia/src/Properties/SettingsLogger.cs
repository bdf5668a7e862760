/*
 * Logs each change and each save of the shared Settings.Default, showing "***" instead of the new
 * AuthenticationKey value. Init must run after ServiceProviderFactory.Init, because
 * ServiceProvider throws until then. Init should also run only once, since each call subscribes
 * the handlers again and duplicates every log line.
 */
using System.ComponentModel;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Rentenia.Properties;

public static class SettingsLogger
{
    private static ILogger? _logger;
    
    public static void Init()
    {
        _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger>(ServiceProviderFactory.ServiceProvider);
        
        Settings.Default.SettingChanging += SettingChangingEventHandler;
        Settings.Default.SettingsSaving += SettingsSavingEventHandler;
    }
    
    private static void SettingChangingEventHandler(object? sender, System.Configuration.SettingChangingEventArgs e)
    {
        var newValue = e.SettingName == nameof(Settings.AuthenticationKey) ? "***" : e.NewValue;
        _logger?.LogInformation("Changing setting for {SettingName} from {sender} to {NewValue}", e.SettingName, sender, newValue);
    }

    private static void SettingsSavingEventHandler(object? sender, CancelEventArgs e)
    {
        _logger?.LogInformation("Saving settings for {sender}", sender);
    }
}
