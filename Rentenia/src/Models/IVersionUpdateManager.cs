/*
 * Declares version checking and updating, with change notifications for UpdateAvailable, Updating
 * and the current version string.
 */
using System.ComponentModel;

namespace Rentenia.Models;

public interface IVersionUpdateManager : INotifyPropertyChanged, INotifyPropertyChanging
{
    bool UpdateAvailable { get; }
    bool Updating { get; }
    string CurrentVersion { get; }
    Task CheckForUpdate(bool showResult);
    Task UpdateApp();
}
