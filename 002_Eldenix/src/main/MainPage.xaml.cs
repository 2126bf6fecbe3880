/*
 * Main screen showing remaining time, free hours, the current IP and its location, the selected
 * country and the connect button, all read from the app's connection manager. OnOpened subscribes
 * to the manager's events and draws every part once. OnClosed removes the same handlers, so a
 * closed page stops reacting. Each handler only calls the matching update method, which reads
 * fresh values from the manager rather than event data. OnLocalized sets the translated texts and
 * redraws the parts whose text depends on the language.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eldenix.connection;
using Eldenix.connection.models;
using Eldenix.payment;
using Eldenix.settings;
using Eldenix.utils;
using Eldenix.views;

namespace Eldenix.main
{
    public partial class MainPage : BasePage
    {
        /// <summary>
        /// True while remaining time is shown as a clock rather than in days. updateTimer compares
        /// it with the current time to notice a switch between the two modes and then lets
        /// updateLimits redo the layout.
        /// </summary>
        private bool isShowingTimer;
        /// <summary>
        /// Zero width used to hide the hour column.
        /// </summary>
        private GridLength nullLength = new GridLength(0);

        public MainPage(BasePageHostWindow _parentWindow) : base(_parentWindow)
        {
            InitializeComponent();
        }

        public override void OnOpened()
        {
            App.getConnectionManager.LimitsUpdated += ConnectionManager_LimitsUpdated;
            App.getConnectionManager.SecondTimerTick += ConnectionManager_SecondTimerTick;
            App.getConnectionManager.SubscriptionHasExpired += ConnectionManager_SubscriptionHasExpired;
            App.getConnectionManager.IpUpdated += ConnectionManager_IpUpdated;
            App.getConnectionManager.SelectCountryChanged += ConnectionManager_SelectCountryChanged;
            App.getConnectionManager.ConnectionStateChanged += ConnectionManager_ConnectionStateChanged;
            App.getConnectionManager.ConnectionAbilityChanged += ConnectionManager_ConnectionAbilityChanged;
            
            // The manager may already hold data before the page opens, so each part is drawn now
            // instead of waiting for the next event.
            updateLimits();
            updateIp();
            updateSelectedCountry();
            updateConnectionState();
            updateConnectionAbility();
        }

        public override void OnClosed()
        {
            // Must mirror OnOpened exactly; a handler left subscribed would keep updating this
            // page after it is closed.
            App.getConnectionManager.LimitsUpdated -= ConnectionManager_LimitsUpdated;
            App.getConnectionManager.SecondTimerTick -= ConnectionManager_SecondTimerTick;
            App.getConnectionManager.SubscriptionHasExpired -= ConnectionManager_SubscriptionHasExpired;
            App.getConnectionManager.IpUpdated -= ConnectionManager_IpUpdated;
            App.getConnectionManager.SelectCountryChanged -= ConnectionManager_SelectCountryChanged;
            App.getConnectionManager.ConnectionStateChanged -= ConnectionManager_ConnectionStateChanged;
            App.getConnectionManager.ConnectionAbilityChanged -= ConnectionManager_ConnectionAbilityChanged;
        }

        private void imageLogo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Urls.openUrlIgnoringErrors("https://www.vpn-service.example");
        }

        private void ConnectionManager_LimitsUpdated()
        {
            updateLimits();
        }

        private void ConnectionManager_SecondTimerTick()
        {
            updateTimer();
        }

        private void ConnectionManager_SubscriptionHasExpired()
        {
            updateLimits();
        }

        private void updateTimer()
        {
            int seconds = App.getConnectionManager.getAvailableSeconds;

            // With at least Time.DAY seconds left, only whole days are shown, formatted by
            // Time.toDays.
            if (seconds >= Time.DAY)
            {
                // A flag still set means the time has just moved from clock mode to day mode.
                // updateLimits resets the flag before calling updateTimer again, so this does not
                // recurse.
                if (isShowingTimer) {
                    updateLimits();
                }
                
                textTimer.Text = Time.toDays(seconds / Time.DAY);
            }
            else
            {
                if (!isShowingTimer) {
                    updateLimits();
                }
                
                // Example: 3725 seconds gives sec 5, min 62 and hour 1, then min 2, shown as
                // "01:02:05".
                int sec = seconds%60;
                int min = seconds/60;
                int hour = min/60;

                min %= 60;
                hour %= 24;
                
                textTimer.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", hour, min, sec);
            }
        }

        private void updateLimits()
        {
            // -1 is treated as limits not known yet: a progress bar is shown in place of the
            // timer, and the buy button stays hidden.
            if (App.getConnectionManager.getAvailableSeconds == -1) {
                groupBoxTimer.Visibility = Visibility.Hidden;
                groupBoxBuy.Visibility = Visibility.Visible;
                
                lineProgressBarTimer.Visibility = Visibility.Visible;
                buttonBuy.Visibility = Visibility.Collapsed;

                columnHour.Width = nullLength;
                
                return;
            }

            lineProgressBarTimer.Visibility = Visibility.Collapsed;

            bool isTimerMode = App.getConnectionManager.getAvailableSeconds >= Time.DAY;
            // Set before the updateTimer call at the end, so that call sees a matching mode and
            // does not call back here.
            this.isShowingTimer = !isTimerMode;
            // Zero or fewer seconds hides the timer and shows the buy group with its button.
            bool isVisible = App.getConnectionManager.getAvailableSeconds > 0;

            int hours = App.getConnectionManager.getAvailableHours;

            groupBoxTimer.Visibility = (isVisible) ? Visibility.Visible : Visibility.Hidden;
            groupBoxBuy.Visibility = (isVisible) ? Visibility.Collapsed : Visibility.Visible;
            
            buttonBuy.Visibility = (isVisible) ? Visibility.Collapsed : Visibility.Visible;
            columnHour.Width = (isTimerMode) ? nullLength : GridLength.Auto;
            
            // With 5 free hours the button reads "+1/5". With 0 it is hidden, and the earn-hours
            // button appears in its place.
            buttonAddHour.Content = "+1/"+hours;
            buttonAddHour.IsEnabled = hours > 0;
            buttonAddHour.Visibility = (hours > 0) ? Visibility.Visible : Visibility.Collapsed;
            buttonEarnHours.Visibility = (hours > 0) ? Visibility.Collapsed : Visibility.Visible; 
            
            updateTimer();
        }

        private void groupBoxTimer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Asks the manager to refresh, then redraws at once from what it already holds; a
            // later LimitsUpdated event redraws again.
            App.getConnectionManager.updateLimits();
            updateLimits();
        }

        private void buttonBuy_Click(object sender, RoutedEventArgs e)
        {
            PaymentManager.openPaymentWebpage(null);
        }

        private void buttonAddHour_Click(object sender, RoutedEventArgs e)
        {
            App.getConnectionManager.addHour();
            // Redrawn right away so the hour count and timer reflect the added hour without
            // waiting for an event.
            updateLimits();
        }

        private void buttonEarnHours_Click(object sender, RoutedEventArgs e)
        {
            // The current username is appended to the page path.
            Urls.openUrlIgnoringErrors("https://www.vpn-service.example/index/get-free-hours/"+Settings.username);
        }

        private void ConnectionManager_IpUpdated()
        {
            updateIp();
        }

        private void updateIp()
        {
            IpDetails ipDetails = App.getConnectionManager.getIpDetails;

            // Null details are treated as still loading: the location grid is hidden behind a
            // progress bar.
            if (ipDetails == null) {
                gridLocation.Visibility = Visibility.Hidden;
                lineProgressBarLocation.Visibility = Visibility.Visible;
            }
            else {
                gridLocation.Visibility = Visibility.Visible;
                lineProgressBarLocation.Visibility = Visibility.Hidden;

                List<DynamicIp> ips = App.getConnectionManager.getAvailableIps;
                
                imageLocationCountry.Source = ResourceLoader.loadFlag(ipDetails.countryCode);
                textIp.Text = ipDetails.ip;
                textCountryName.Text = ipDetails.countryName;
                textCityName.Text = ipDetails.city;

                // The combo box replaces the plain IP text only when more than one address is
                // offered. It preselects the entry equal to the current IP, and falls back to the
                // first entry when none matches.
                if (ips != null && ips.Count > 1) {
                    textIp.Visibility = Visibility.Collapsed;
                    comboBoxDynamicIps.Visibility = Visibility.Visible;
                    comboBoxDynamicIps.IsEnabled = true;
                    // Filling and selecting here raises SelectionChanged. When the selected
                    // address equals the current IP, the handler does nothing.
                    comboBoxDynamicIps.ItemsSource = ips;

                    foreach (DynamicIp dynamicIp in ips) {
                        if (dynamicIp.ip == ipDetails.ip) {
                            comboBoxDynamicIps.SelectedItem = dynamicIp;
                            break;
                        }
                    }

                    if (comboBoxDynamicIps.SelectedIndex == -1) {
                        comboBoxDynamicIps.SelectedIndex = 0;
                    }
                }
                else {
                    textIp.Visibility = Visibility.Visible;
                    comboBoxDynamicIps.Visibility = Visibility.Hidden;
                }
            }
        }

        private void comboBoxDynamicIps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DynamicIp dynamicIp = comboBoxDynamicIps.SelectedItem as DynamicIp;
            
            if (dynamicIp == null) {
                return;
            }

            IpDetails currentIp = App.getConnectionManager.getIpDetails;
            
            // Only a real change is sent. The combo box stays disabled until updateIp runs again
            // with several addresses, which enables it again.
            if (dynamicIp.ip != currentIp.ip) {
                App.getConnectionManager.setDynamicIp(dynamicIp.ip);
                comboBoxDynamicIps.IsEnabled = false;
            }
        }

        private void ConnectionManager_SelectCountryChanged(bool isManual)
        {
            updateSelectedCountry();
        }

        private void updateSelectedCountry()
        {
            List<Country> countries = App.getConnectionManager.getCountries;

            // A null country list is treated as not loaded yet, and a progress bar is shown.
            if (countries == null)
            {
                gridSelectedCountry.Visibility = Visibility.Hidden;
                lineProgressBarSelectedCountries.Visibility = Visibility.Visible;
            }
            else
            {
                gridSelectedCountry.Visibility = Visibility.Visible;
                lineProgressBarSelectedCountries.Visibility = Visibility.Hidden;

                Country selectedCountry = App.getConnectionManager.getSelectedCountry;

                imageSelectedCountryFlag.Source = selectedCountry.getFlag;
                textSelectedCountry.Text = selectedCountry.getName;

                string serverText = getServerText(selectedCountry);

                // Null means there is no server to name, so the line is collapsed.
                if (serverText == null) {
                    textSelectedServer.Visibility = Visibility.Collapsed;
                } else {
                    textSelectedServer.Visibility = Visibility.Visible;
                    textSelectedServer.Text = serverText;
                }
            }
        }

        private string getServerText(Country _selectedCountry)
        {
            // For the automatic country, the text names the best country and a server joined by a
            // comma. The server is that country's chosen one, or its best server when the choice
            // is automatic.
            if (Country.isAuto(_selectedCountry)) {
                Country bestCountry = App.getConnectionManager.getBestCountry();

                if (bestCountry != null)
                {
                    Server server = bestCountry.getSelectedServer;

                    if (Server.isAuto(server)) {
                        server = bestCountry.getBestServer;
                    }
                
                    if (server != null) {
                        return string.Format("{0}, {1}", bestCountry.getName, server.name);
                    }
                }
            }
            else {
                Server server = _selectedCountry.getSelectedServer;

                // For a fixed country, a server is named only when a specific one is chosen; an
                // automatic choice yields null and hides the line.
                if (Server.isAuto(server) == false) {
                    return server.name;
                }
            }

            return null;
        }

        private void groupBoxSelectedCountry_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switchPage(new SelectCountryPage(hostWindow));
        }

        private void ConnectionManager_ConnectionStateChanged()
        {
            updateConnectionState();
        }
        
        private void ConnectionManager_ConnectionAbilityChanged()
        {
            updateConnectionAbility();
        }

        private void updateConnectionState()
        {
            // DISCONNECTING has no case here, so the button keeps its previous text while
            // disconnecting.
            switch (App.getConnectionManager.getConnectionState)
            {
                case ConnectionState.DISCONNECTED:
                    buttonConnect.Content = Lang.current.connect;
                    break;
                case ConnectionState.CONNECTING:
                    buttonConnect.Content = Lang.current.cancel;
                    break;
                case ConnectionState.CONNECTED:
                    buttonConnect.Content = Lang.current.disconnect;
                    break;
            }
            
            // Whether the button is enabled depends on the state as well, so it is refreshed after
            // every state change.
            updateConnectionAbility();
        }

        private void updateConnectionAbility()
        {
            ConnectionState state = App.getConnectionManager.getConnectionState;
            ConnectivityAbility ability = App.getConnectionManager.getConnectionAbility;

            // Disconnected: enabled only when the manager reports AVAILABLE. Disconnecting:
            // disabled. Connecting or connected: enabled so the user can cancel or disconnect.
            if (state == ConnectionState.DISCONNECTED) {
                buttonConnect.IsEnabled = ability == ConnectivityAbility.AVAILABLE;
            }
            else if (state == ConnectionState.DISCONNECTING) {
                buttonConnect.IsEnabled = false;
            }
            else {
                buttonConnect.IsEnabled = true;
            }
        }

        private void buttonConnect_Click(object sender, RoutedEventArgs e)
        {
            // The manager picks connect or disconnect from its own state; the button text follows
            // through ConnectionStateChanged.
            App.getConnectionManager.connectOrDisconnect();
        }

        protected override void OnLocalized()
        {
            imageLogo.ToolTip = Lang.current.click_to_go_to_site;
            
            groupBoxTimer.Header = Lang.current.time_left;
            groupBoxTimer.ToolTip = Lang.current.click_to_refresh;

            groupBoxBuy.Header = Lang.current.time_left;
            buttonBuy.Content = Lang.current.buy;
            
            groupBoxHours.Header = Lang.current.hours_free;
            buttonEarnHours.Content = Lang.current.get_free_hours;
            // Redrawn here because the add-hour button and the timer are set there and depend on
            // current values.
            updateLimits();
            
            groupBoxLocation.Header = Lang.current.your_location;
            
            groupBoxSelectedCountry.Header = Lang.current.selected_country;
            groupBoxSelectedCountry.ToolTip = Lang.current.click_to_select_country;
            updateSelectedCountry();
            
            updateConnectionState();
        }
    }
}
