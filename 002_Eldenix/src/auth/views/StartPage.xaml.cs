/*
 * Start screen shown while waiting for the network: the status line reads
 * NetworkState.IsNetworkAvailable and is refreshed on open, on every NetworkStateChanged while the
 * page is open, and on a language change. Its buttons open the proxy settings or close the app.
 */
using System.Windows;
using Eldenix.utils;
using Eldenix.views;

namespace Eldenix.auth.views
{
    public partial class StartPage : BasePage
    {
        public StartPage(BasePageHostWindow _parentWindow)
            : base(_parentWindow)
        {
            InitializeComponent();
        }

        public override void OnOpened()
        {
            // Subscribed only while the page is open and removed in OnClosed, so a replaced start
            // page stops updating.
            NetworkState.NetworkStateChanged += NetworkState_NetworkStateChanged;

            updateStatus();
        }

        public override void OnClosed()
        {
            NetworkState.NetworkStateChanged -= NetworkState_NetworkStateChanged;
        }

        public override string getTitle()
        {
            return "Eldenix";
        }

        void NetworkState_NetworkStateChanged()
        {
            updateStatus();
        }

       
        private void buttonProxySettings_Click(object sender, RoutedEventArgs e)
        {
            switchPage(new ProxySettingsPage(hostWindow));
        }

        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            App.close();
        }

        protected override void OnLocalized()
        {
            updateStatus();

            buttonProxySettings.Content = Lang.current.proxy_settings;
            buttonExit.Content = Lang.current.exit;
        }

        private void updateStatus()
        {
            // An available network shows the initialization text; otherwise the page shows the
            // waiting-for-connection text.
            textStatus.Text = NetworkState.IsNetworkAvailable ? Lang.current.initialization : Lang.current.waiting_for_internet_connection;
        }
    }
}
