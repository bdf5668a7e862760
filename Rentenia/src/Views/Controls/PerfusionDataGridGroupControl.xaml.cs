/*
 * When a radio button in this control is checked, it broadcasts a message naming the radio
 * button's bound PerfusionParameter through the default weak-reference messenger.
 */
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Utility;
using Rentenia.ViewModels;

namespace Rentenia.Views.Controls {

    public partial class PerfusionDataGridGroupControl : UserControl {

        public PerfusionDataGridGroupControl() {
            InitializeComponent();
        }

        private void ToggleButtonOnChecked(object sender, RoutedEventArgs e) {
            if (sender is not RadioButton) return;
            // Only a radio button whose data context is a PerfusionParameter sends the message;
            // other senders are silently ignored.
            if (((FrameworkElement)sender).DataContext is not PerfusionParameter param) return;

            WeakReferenceMessenger.Default.Send(new PerfusionDataGridChangeParameterMessage(param.Name, false));
        }
    }
}
