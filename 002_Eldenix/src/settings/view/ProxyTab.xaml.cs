/*
 * Mirrors the proxy part of Settings in a settings tab. setControlsStateFromSettings copies the
 * stored mode, host, port, username and password into the controls, and
 * setSettingsFromControlState hands the chosen mode back to ProxySettings. OnLocalized fills the
 * labels from the current language.
 */
using Eldenix.views;
using System.Windows.Controls;
using System.Windows;

namespace Eldenix.settings.view
{
    /// <summary>
    /// Interaction logic for ProxyTab.xaml
    /// </summary>
    public partial class ProxyTab : BaseUserControl
    {
        public ProxyTab()
        {
            InitializeComponent();
        }

        public void setControlsStateFromSettings()
        {
            // Each radio button is checked only when proxyState matches its mode, so one button is
            // checked for SYSTEM, DISABLED or MANUAL and none for any other value.
            radioSystemProxy.IsChecked = Settings.proxyState == ProxyState.SYSTEM;
            radioDisableProxy.IsChecked = Settings.proxyState == ProxyState.DISABLED;
            radioManualProxy.IsChecked = Settings.proxyState == ProxyState.MANUAL;
            txtHost.Text = Settings.proxyHost;
            txtPort.Text = Settings.proxyPort;
            txtUsername.Text = Settings.proxyUsername;
            pwdPassword.Password = Settings.proxyPassword;
        }

        public void setSettingsFromControlState()
        {
            // Only the first checked radio button is acted on, and if none is checked no proxy
            // setting changes. Host, port and credentials are passed only for the manual mode, as
            // the raw text of the fields.
            if (radioSystemProxy.IsChecked == true)
                ProxySettings.setSystemProxy();
            else if (radioDisableProxy.IsChecked == true)
                ProxySettings.setDisabledProxy();
            else if (radioManualProxy.IsChecked == true)
                ProxySettings.setManualProxy(txtHost.Text, txtPort.Text, txtUsername.Text, pwdPassword.Password);
        }

        protected override void OnLocalized()
        {
            groupBoxProxySettings.Header = Eldenix.utils.Lang.current.proxy_settings;
            radioSystemProxy.Content = Eldenix.utils.Lang.current.use_system_proxy;
            radioDisableProxy.Content = Eldenix.utils.Lang.current.do_not_use_proxy;
            radioManualProxy.Content = Eldenix.utils.Lang.current.manual_proxy_setup;
            textHost.Text = Eldenix.utils.Lang.current.host;
            textPort.Text = Eldenix.utils.Lang.current.port;
            textUsername.Text = Eldenix.utils.Lang.current.username;
            textPassword.Text = Eldenix.utils.Lang.current.password;
        }
    }
}
