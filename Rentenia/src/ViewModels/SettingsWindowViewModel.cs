/*
 * Backs the settings window: it fills the language, font-family, update-channel and culture lists
 * once at construction, and exposes update, password and DICOM node actions. The constructor
 * starts a background fetch of the DICOM node's host, port and Aet, which fills the read-only
 * properties later, when the server answers. CheckUpdate and InstallUpdate clear their Ready flag
 * for the length of the call, so bindings can tell a call is running. A successful password change
 * shows the server's message and broadcasts a LogoutMessage. Several static flags switch parts of
 * the window on or off for all instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models;
using Rentenia.Properties;
using Rentenia.Utility;
using Rentenia.Views.Utility;
using Microsoft.Extensions.Logging;

namespace Rentenia.ViewModels
{
    public class SettingsWindowViewModel : ObservableObject
    {
        private int _selectedFontIndex;

        private readonly IWarningSystem _warningSystem;
        private readonly Models.Data.IServerHandler _serverHandler;
        private readonly ILogger _logger;

        public IVersionUpdateManager VersionUpdateManager { get; }
        public ObservableCollection<LanguageComboBoxItemViewModel> Languages { get; } = new ObservableCollection<LanguageComboBoxItemViewModel>();
        public ObservableCollection<FontFamilyComboBoxItemViewModel> FontFamilies { get; } = new ObservableCollection<FontFamilyComboBoxItemViewModel>();
        public Models.Data.IServerHandler ServerHandler { get; }
        /// <summary>
        /// Static, so it is shared by every instance; it defaults to false, unlike the static flags
        /// below, which default to true.
        /// </summary>
        public static bool LanguageSelectionEnabled { get; set; }
        public ObservableCollection<string> UpdateChannels { get; }
        public ObservableCollection<CultureInfo> CultureInfoCollection { get; } = new ObservableCollection<CultureInfo>();

        public int SelectedFontIndex
        {
            get => _selectedFontIndex;
            // Setting -1 or any index outside FontFamilies throws once the value has changed.
            set
            {
                // A choice is stored and applied at once, as a language's font is.
                if (SetProperty(ref _selectedFontIndex, value)) ViewUtility.SetFontFamily(FontFamilies[value].FontFamily);
            }
        }

        /// <summary>
        /// Both Ready flags start true, so the actions are available before any call.
        /// </summary>
        private bool _readyToCheckForUpdate = true;

        public bool ReadyToInstallUpdate
        {
            get => _readyToInstallUpdate;
            set => SetProperty(ref _readyToInstallUpdate, value);
        }

        public bool ReadyToCheckForUpdate
        {
            get => _readyToCheckForUpdate;
            set => SetProperty(ref _readyToCheckForUpdate, value);
        }

        private bool _readyToInstallUpdate = true;
        private string _dicomNodeHost = string.Empty;
        private string _dicomNodePort = string.Empty;
        private string _dicomNodeAet = string.Empty;

        /// <summary>
        /// These three are set only by UpdateDicomNodeInfo and stay empty when the tab is off or
        /// the server returns nothing.
        /// </summary>
        public string DicomNodeHost
        {
            get => _dicomNodeHost;
            private set => SetProperty(ref _dicomNodeHost, value);
        }

        public string DicomNodePort
        {
            get => _dicomNodePort;
            private set => SetProperty(ref _dicomNodePort, value);
        }

        public string DicomNodeAet
        {
            get => _dicomNodeAet;
            private set => SetProperty(ref _dicomNodeAet, value);
        }

        public SettingsWindowViewModel(
            ILogger logger,
            IVersionUpdateManager versionUpdateManager,
            Models.Data.IServerHandler serverHandler,
            IWarningSystem warningSystem)
        {
            _logger = logger;
            VersionUpdateManager = versionUpdateManager;
            _serverHandler = serverHandler;
            ServerHandler = serverHandler;
            _warningSystem = warningSystem;

            foreach (var item in ViewUtility.LanguageList)
            {
                Languages.Add(item);
            }

            foreach (var fontFamily in ViewUtility.FontFamilyDictionary.Keys)
            {
                FontFamilies.Add(new FontFamilyComboBoxItemViewModel(logger, fontFamily));
            }
            // The stored family is shown as chosen; one that is not installed leaves none chosen.
            _selectedFontIndex = FontFamilies.ToList().FindIndex(f => f.FontFamily == ViewSettings.Default.FontFamily);

            // Only these two channel names are offered.
            UpdateChannels = new ObservableCollection<string>(new[]
            {
                "stable",
                "beta",
            });

            // Every culture .NET knows, neutral and specific alike, is added once for each view
            // model.
            CultureInfoCollection.AddRange(CultureInfo.GetCultures(CultureTypes.AllCultures));
            // The constructor does not wait here; the DICOM fields fill in whenever the server
            // replies.
            Task.Run(UpdateDicomNodeInfo);
        }

        private async void UpdateDicomNodeInfo()
        {
            // When the tab is hidden, no server request is made at all.
            if (!Settings.Default.ShowDicomNodeTab)
            {
                return;
            }

            var dicomNodeInfo = await _serverHandler.GetDicomNodeInfo();

            // A null result leaves the fields empty; the pattern also binds the non-null value to
            // info.
            if (dicomNodeInfo is not { } info)
            {
                return;
            }

            DicomNodeHost = info.Host;
            DicomNodePort = info.Port.ToString();
            DicomNodeAet = info.Aet;
        }

        public async Task CheckUpdate()
        {
            _logger.LogInformation("Checking for update");
            // The flag is set true again only after the check finishes; if CheckForUpdate throws,
            // it stays false.
            ReadyToCheckForUpdate = false;
            // Because of ConfigureAwait(false), the flag reset below can run on a thread-pool
            // thread.
            await Task.Run(() => VersionUpdateManager.CheckForUpdate(true)).ConfigureAwait(false);
            ReadyToCheckForUpdate = true;
        }

        public async Task InstallUpdate()
        {
            ReadyToInstallUpdate = false;
            // Same pattern as CheckUpdate: the flag is restored only when UpdateApp returns
            // normally.
            await Task.Run(() => VersionUpdateManager.UpdateApp()).ConfigureAwait(false);
            ReadyToInstallUpdate = true;
        }

        /// <summary>
        /// These static switches default to true, so every part shows unless some code turns it
        /// off.
        /// </summary>
        public static bool DisplaySettingsCardEnabled { get; set; } = true;

        public static bool SecurityTabEnabled { get; set; } = true;

        public static bool CheckUpdateButtonEnabled { get; set; } = true;

        public static bool ShowExportReportSettings { get; set; } = true;

        public async Task<bool> EditPassword(string oldPassword, string newPassword, string confirmPassword)
        {
            // A mismatched confirmation stops here with a local warning and no server call.
            if (newPassword != confirmPassword)
            {
                _warningSystem.ShowDialog(WarningWindowKind.Warning, false, "ConfirmPasswordFailedError");
                return false;
            }

            // The server returns a success flag and a message, and that message is shown either
            // way.
            var (success, message) = await _serverHandler.EditPassword(oldPassword, newPassword).ConfigureAwait(false);

            if (success)
            {
                _warningSystem.ShowDialog(WarningWindowKind.Info, false, message);
                // A LogoutMessage goes to every registered recipient; the method still returns
                // true afterwards.
                WeakReferenceMessenger.Default.Send(new LogoutMessage());
                return true;
            }

            _warningSystem.ShowDialog(WarningWindowKind.Warning, false, message);
            return false;
        }
    }
}
