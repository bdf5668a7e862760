/*
 * Backs the serial-key window: CopyHardwareId puts the manager's hardware ID on the clipboard, and
 * Validate asks the manager to check the key and shows a warning when it fails. Both leave the
 * real work to the injected ISerialKeyManager.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Models;
using Rentenia.Views.Utility;

namespace Rentenia.ViewModels
{
    class ValidateSerialKeyWindowViewModel : ObservableObject
    {
        private ILogger _logger;
        private IWarningSystem _warningSystem;
        public ValidateSerialKeyWindowViewModel(
            ILogger logger, 
            ISerialKeyManager serialKeyManager,
            IWarningSystem warningSystem)
        {
            _logger = logger;
            _warningSystem = warningSystem;
            SerialKeyManager = serialKeyManager;
        }

        public ISerialKeyManager SerialKeyManager { get; }

        public void CopyHardwareId()
        {
            // Clipboard failures are logged and swallowed, so the caller gets no error.
            try
            {
                System.Windows.Clipboard.SetText(SerialKeyManager.HardwareId);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error copying hardware id to clipboard");
                return;
            }
        }

        public bool Validate()
        {
            var isValidated = SerialKeyManager.Validate();

            if(!isValidated)
            {
                // On failure, a warning dialog is shown with the resource key
                // ValidateSerialKeyFailed; the result is returned either way.
                _warningSystem.ShowDialog(WarningWindowKind.Warning, true, "ValidateSerialKeyFailed");
            }

            return isValidated;
        }
    }
}
