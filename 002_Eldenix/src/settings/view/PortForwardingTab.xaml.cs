using Eldenix.settings.models;
using Eldenix.utils;
using Eldenix.views;
using Eldenix.Windows;
using System.Windows;
using System.Windows.Controls;

namespace Eldenix.settings.view
{
    /// <summary>
    /// Interaction logic for PortForwardingTab.xaml
    /// </summary>
    public partial class PortForwardingTab : BaseUserControl
    {
        public PortForwardingTab()
        {
            InitializeComponent();
            textMessage.hideMessage();
        }

        public void SettingsManager_PortForwardings()
        {
            if (App.getSettingsManager.IsForwardingsUpdating)
            {
                gridPortForwardings.Visibility = Visibility.Hidden;
                blockerPortForwardings.Visibility = Visibility.Visible;
                return;
            }

            listViewPortForwardings.ItemsSource = App.getSettingsManager.getPortForwardings;

            gridPortForwardings.Visibility = Visibility.Visible;
            blockerPortForwardings.Visibility = Visibility.Hidden;
        }

        public void SettingsManager_PortForwardingAdded()
        {
            textMessage.showMessage(Lang.current.new_port_forwarding_success);
        }

        public void SettingsManager_PortForwardingAddFailed()
        {
            textMessage.showErrorMessage(Lang.current.new_port_forwarding_failed);
        }

        public void SettingsManager_PortForwardingEdit()
        {
            textMessage.showMessage(Lang.current.edit_port_forwarding_success);
        }

        public void SettingsManager_PortForwardingEditFailed()
        {
            textMessage.showErrorMessage(Lang.current.edit_port_forwarding_failed);
        }

        public void SettingsManager_PortForwardingRemoved()
        {
            textMessage.showMessage(Lang.current.remove_port_forwarding_success);
        }

        public void SettingsManager_PortForwardingRemoveFailed()
        {
            textMessage.showErrorMessage(Lang.current.remove_port_forwarding_failed);
        }

        private void listViewPortForwardings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            buttonEdit.IsEnabled = listViewPortForwardings.SelectedItem != null;
            buttonRemove.IsEnabled = listViewPortForwardings.SelectedItem != null;
        }

        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            string outPort = askOutPort(Lang.current.new_port_forwarding);
            if (!string.IsNullOrEmpty(outPort))
            {
                App.getSettingsManager.addPortForwarding(outPort);
            }
        }

        private void buttonEdit_Click(object sender, RoutedEventArgs e)
        {
            PortForwarding portForwarding = listViewPortForwardings.SelectedItem as PortForwarding;
            if (portForwarding != null)
            {
                string outPort = askOutPort(Lang.current.edit_port_forwarding);
                if (!string.IsNullOrEmpty(outPort))
                {
                    App.getSettingsManager.editPortForwarding(portForwarding.InPort, outPort);
                }
            }
        }

        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            PortForwarding portForwarding = listViewPortForwardings.SelectedItem as PortForwarding;
            if (portForwarding != null)
            {
                MessageBoxResult result = MessageBox.Show(string.Format(Lang.current.remove_port_forwarding_warning, portForwarding.InPort), Lang.current.remove_port_forwarding, MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    App.getSettingsManager.removePortForwarding(portForwarding.InPort);
                }
            }
        }

        /// <summary>
        /// asks the out port in a dialog; returns null when the dialog is cancelled or left empty
        /// </summary>
        private string askOutPort(string _title)
        {
            InputPortDialog dialog = new InputPortDialog(_title);
            dialog.Owner = Window.GetWindow(this);
            if (dialog.ShowDialog() == true)
            {
                return dialog.txt.Text.Trim();
            }
            return null;
        }

        public void setControlsStateFromSettings()
        {
            App.getSettingsManager.updatePortForwardings();
        }

        protected override void OnLocalized()
        {
            groupBoxPortForwardings.Header = Lang.current.settings_portforwarding;
            columnInPort.Header = Lang.current.in_port;
            columnOutPort.Header = Lang.current.out_port;
            buttonAdd.Content = Lang.current.add;
            buttonEdit.Content = Lang.current.edit;
            buttonRemove.Content = Lang.current.remove;
            textPortForwardingsBlockReason.Text = Lang.current.loading;
        }
    }
}
