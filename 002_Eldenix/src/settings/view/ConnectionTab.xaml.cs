using Eldenix.settings.models;
using Eldenix.utils;
using Eldenix.views;
using System;
using System.Net.NetworkInformation;

namespace Eldenix.settings.view
{
    /// <summary>
    /// Interaction logic for ConnectionTab.xaml
    /// </summary>
    public partial class ConnectionTab : BaseUserControl
    {
        public ConnectionTab()
        {
            InitializeComponent();
        }

        public void setControlsStateFromSettings()
        {
            radioTcp.IsChecked = Settings.protocol == Protocols.TCP;
            radioUdp.IsChecked = Settings.protocol == Protocols.UDP;

            checkBoxShutdownInterface.IsChecked = Settings.shutdownInterface;
            comboBoxInterfaces.Items.Clear();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ppp)
                {
                    SuperficialNetworkInterface item = SuperficialNetworkInterface.from(networkInterface);
                    comboBoxInterfaces.Items.Add(item);
                    if (item.id == Settings.shutdownInterfaceId)
                    {
                        comboBoxInterfaces.SelectedItem = item;
                    }
                }
            }
            if (comboBoxInterfaces.SelectedIndex == -1 && comboBoxInterfaces.Items.Count > 0)
            {
                comboBoxInterfaces.SelectedIndex = 0;
            }

            checkBoxUseAntiDPI.IsChecked = Settings.useAntiDPI;
            checkBoxDisableDnsFilter.IsChecked = Settings.disableDnsFilter;
        }

        public void setSettingsFromControlState()
        {
            if (radioTcp.IsChecked == true)
                Settings.protocol = Protocols.TCP;
            else if (radioUdp.IsChecked == true)
                Settings.protocol = Protocols.UDP;

            Settings.shutdownInterface = checkBoxShutdownInterface.IsChecked == true;
            SuperficialNetworkInterface selectedInterface = comboBoxInterfaces.SelectedItem as SuperficialNetworkInterface;
            Settings.shutdownInterfaceId = selectedInterface != null ? selectedInterface.id : String.Empty;
            Settings.useAntiDPI = checkBoxUseAntiDPI.IsChecked == true;
            Settings.disableDnsFilter = checkBoxDisableDnsFilter.IsChecked == true;
        }

        protected override void OnLocalized()
        {
            groupBoxProtocol.Header = Lang.current.connection_protocol;
            groupBoxConnectionControl.Header = Lang.current.connection_control;
            checkBoxShutdownInterface.Content = Lang.current.shutdown_network_interface;
            checkBoxUseAntiDPI.Content = Lang.current.use_antidpi;
            checkBoxDisableDnsFilter.Content = Lang.current.disable_dns_filter;
        }
    }
}
