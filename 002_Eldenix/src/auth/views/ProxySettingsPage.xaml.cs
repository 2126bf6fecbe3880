/*
 * Proxy settings page: OnOpened fills the radio buttons and fields from the stored Settings. OK
 * writes the chosen mode through ProxySettings, saves, calls NetworkState.update and returns to
 * the start page; Cancel returns without saving.
 */
using Eldenix.settings;
using Eldenix.utils;
using Eldenix.views;
using System.Windows;
using System.Windows.Controls;

namespace Eldenix.auth.views
{
    public partial class ProxySettingsPage : BasePage
    {
        public ProxySettingsPage(BasePageHostWindow _parentWindow)
            : base(_parentWindow)
        {
            InitializeComponent();            
        }

        public override void OnOpened()
        {
            // One radio button is checked when proxyState is one of these three values; for any
            // other value none is checked, and OK would then take the manual branch.
            radioDisableProxy.IsChecked = Settings.proxyState == ProxyState.DISABLED;
            radioSystemProxy.IsChecked = Settings.proxyState == ProxyState.SYSTEM;
            radioManualProxy.IsChecked = Settings.proxyState == ProxyState.MANUAL;

            txtHost.Text = Settings.proxyHost;
            txtPort.Text = Settings.proxyPort;
            txtUsername.Text = Settings.proxyUsername;
            pwdPassword.Password = Settings.proxyPassword;
        }

        public override string getTitle()
        {
            return Lang.current.proxy_settings;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            setProxySettings();
            // Runs only after the settings have been saved and before the start page is opened.
            NetworkState.update();
            switchPage(new StartPage(hostWindow));
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            switchPage(new StartPage(hostWindow));
        }

        private void setProxySettings()
        {
            // IsChecked is a nullable bool, hence the == true tests; when neither of the first two
            // is checked, the manual branch runs with the fields exactly as typed.
            if(radioDisableProxy.IsChecked == true)
            {
                ProxySettings.setDisabledProxy();
            }
            else
            if(radioSystemProxy.IsChecked == true)
            {
                ProxySettings.setSystemProxy();
            }
            else
            {
                ProxySettings.setManualProxy(txtHost.Text, txtPort.Text, txtUsername.Text, pwdPassword.Password);
            }

            // Saved once, after whichever branch ran.
            Settings.save();
        }

        protected override void OnLocalized()
        {
            radioSystemProxy.Content = Lang.current.use_system_proxy;
            radioDisableProxy.Content = Lang.current.do_not_use_proxy;
            radioManualProxy.Content = Lang.current.manual_proxy_setup;
            textHost.Text = Lang.current.host;
            textPort.Text = Lang.current.port;
            textUsername.Text = Lang.current.username;
            textPassword.Text = Lang.current.password;

            buttonCancel.Content = Lang.current.cancel;
        }
    }
}
