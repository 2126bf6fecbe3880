/*
 * Shows the application's tray icon and context menu and keeps them in step with network,
 * authorization and connection state. The constructor builds the icon, menu items and animation
 * timer, then subscribes to language, authorization and network events. Finally it applies the
 * current authorization state through onAuthorized or onUnauthorized. onAuthorized attaches the
 * click handlers, the connection manager events and the menu, and onUnauthorized detaches them
 * all, so the icon offers no menu or click actions until authorization. updateIconAndIconText
 * chooses what the icon shows, checking the network first, then authorization, then connection
 * state. showNotify raises balloon tips and keeps a callback that runs when the balloon is clicked
 * and is dropped when it closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Interop;
using Microsoft.Win32;
using Eldenix.log;
using Eldenix.settings;
using Eldenix.settings.views;
using Eldenix.connection;
using Eldenix.connection.models;
using Eldenix.connection.views;
using Eldenix.auth;
using Eldenix.main;

namespace Eldenix.utils
{
    /// <summary>
    /// Each instance owns one NotifyIcon, and dispose releases only that icon.
    /// </summary>
    public class Taskbar
    {
        /// <summary>
        /// Frequency of tooltip animation in Ms
        /// </summary>
        private const int ANIMATION_INTERVAL = 100;
        /// <summary>
        /// Display time of an error balloon in Ms
        /// </summary>
        private const int TIMEOUT_ERROR = 30 * 1000;
        /// <summary>
        /// Display time of an information balloon in Ms
        /// </summary>
        private const int TIMEOUT_INFORMATION = 5 * 1000;
        /// <summary>
        /// Display time of a warning balloon in Ms
        /// </summary>
        private const int TIMEOUT_WARNING = 5 * 1000;

        /// <summary>
        /// One entry is picked at random in the constructor as the second line of the first
        /// tooltip, and the first state update that writes the icon text replaces it.
        /// </summary>
        private static readonly string[] STUFF = new string[] { "Calculation of the Universe length…", "Setting weather conditions…", "Producing heat…", "Searching life meaning…", "Coloring the sky…", "Initialization…" };

        private NotifyIcon icon;
        private ContextMenuStrip menu;
        private ToolStripMenuItem menuItemConnect;
        private ToolStripMenuItem menuItemConnectTo;
        private ToolStripMenuItem menuItemShowMainWindow;
        private ToolStripMenuItem menuItemShowConnectionDetails;
        private ToolStripMenuItem menuItemShowSettingsWindow;
        private ToolStripMenuItem menuItemExitApplication;
        private ToolStripMenuItem menuItemUpdating;
        /// <summary>
        /// Built from the menu's own font with bold added; it marks the Connect item and the
        /// currently selected country in the Connect To list.
        /// </summary>
        private Font BOLD_MENU_ITEM_FONT;
        /// <summary>
        /// Holds the callback from the latest showNotify call. Each call replaces it, even with
        /// null, and closing the balloon clears it.
        /// </summary>
        private VoidHandler onBalloonTipClicked;
        /// <summary>
        /// Drives the three-frame connecting animation; as a WPF DispatcherTimer, its Tick runs on
        /// the dispatcher thread that created it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer connectionAnimationTimer;

        public Taskbar()
        {
            //icon
            icon = new NotifyIcon();
            icon.Visible = true;
            icon.Icon = Properties.Resources.tb_loading;
            icon.Text = string.Format("{0} {1}\n{2}", App.NAME, App.VERSION, STUFF[new Random().Next(STUFF.Length)]);
            //menu
            menu = new ContextMenuStrip();
            // Sizes the item images, which are resources looked up by country code.
            menu.ImageScalingSize = new Size(24, 16);
            menu.ItemClicked += menu_ItemClicked;
            BOLD_MENU_ITEM_FONT = new Font(menu.Font, System.Drawing.FontStyle.Bold);
            //menu items
            //connect
            menuItemConnect = new ToolStripMenuItem();
            menuItemConnect.Font = BOLD_MENU_ITEM_FONT;
            menu.Items.Add(menuItemConnect);
            //connect to
            menuItemConnectTo = new ToolStripMenuItem();
            menuItemConnectTo.DropDownItemClicked += menuItemConnectTo_DropDownItemClicked;
            menu.Items.Add(menuItemConnectTo);

            menu.Items.Add(new ToolStripSeparator());
            //main window
            menuItemShowMainWindow = new ToolStripMenuItem();
            menu.Items.Add(menuItemShowMainWindow);

            menuItemShowConnectionDetails = new ToolStripMenuItem();
            menu.Items.Add(menuItemShowConnectionDetails);

            //settings window
            menuItemShowSettingsWindow = new ToolStripMenuItem();
            menu.Items.Add(menuItemShowSettingsWindow);

            menu.Items.Add(new ToolStripSeparator());
            //application
            menuItemExitApplication = new ToolStripMenuItem();
            menu.Items.Add(menuItemExitApplication);
            //menuItemUpdating
            menuItemUpdating = new ToolStripMenuItem();
            menuItemUpdating.Enabled = false;

            //Connecting animation
            connectionAnimationTimer = new System.Windows.Threading.DispatcherTimer();
            connectionAnimationTimer.Interval = TimeSpan.FromMilliseconds(ANIMATION_INTERVAL);
            // Tag stores the current animation step as a boxed int from 0 to 2, which the Tick
            // handler unboxes and advances.
            connectionAnimationTimer.Tag = 0;
            // Each tick shows one frame and advances the step modulo 3, so with the 100 ms
            // interval the full cycle of frames repeats every 300 ms.
            connectionAnimationTimer.Tick += (_, __) =>
                {
                    int step = (int)connectionAnimationTimer.Tag;
                    if (step == 0) icon.Icon = Properties.Resources.tb_connecting_0;
                    else if (step == 1) icon.Icon = Properties.Resources.tb_connecting_1;
                    else icon.Icon = Properties.Resources.tb_connecting_2;
                    connectionAnimationTimer.Tag = (step + 1) % 3;// %: 0 > 1 > 2 > 0 > 1 > 2 > 0 > ...
                };

            //localize
            Lang.LanguageChanged += localize;
            // Runs only after every menu item and the timer exist, because localize writes their
            // texts and calls updateConnectionState, which may start or stop the timer.
            localize();

            //AuthManager
            AuthManager.Authorized += AuthManager_Authorized;
            AuthManager.Unauthorized += AuthManager_Unauthorized;
            //NetworkState
            NetworkState.NetworkStateChanged += NetworkState_NetworkStateChanged;

            // Applies the authorization state already in effect, since the Authorized or
            // Unauthorized event may have fired before this instance subscribed.
            if (App.getAuthManager.IsAuthorized)
                onAuthorized();
            else
                onUnauthorized();
        }

        public void dispose()
        {
            if (icon != null)
                icon.Dispose();//will free memory.
        }

        //Internet Connectivity
        private void NetworkState_NetworkStateChanged()
        {
            // A network change recomputes the icon and text through the same precedence used
            // everywhere else.
            updateIconAndIconText();
        }

        //AuthManager
        private void AuthManager_Authorized()
        {
            onAuthorized();
        }

        /// <summary>
        /// Wires the icon and the connection manager only while authorized. Assigning the menu and
        /// refreshing the icon come last, after the handlers that keep them current are in place.
        /// </summary>
        private void onAuthorized()
        {
            //sender events
            icon.MouseClick += icon_MouseClick;
            icon.BalloonTipClicked += icon_BalloonTipClicked;
            icon.BalloonTipClosed += icon_BalloonTipClosed;
            //receiver event
            App.getConnectionManager.ConnectionAbilityChanged += ConnectionManager_ConnectionAbilityChanged;
            App.getConnectionManager.ConnectionStateChanged += ConnectionManager_ConnectionStateChanged;
            App.getConnectionManager.CountriesUpdated += ConnectionManager_CountriesUpdated;
            App.getConnectionManager.SelectCountryChanged += ConnectionManager_SelectCountryChanged;

            icon.ContextMenuStrip = menu;
            updateIconAndIconText();
        }

        private void AuthManager_Unauthorized()
        {
            onUnauthorized();
        }

        /// <summary>
        /// Removing a handler that was never added is a no-op for C# events, so this path is also
        /// safe to run at startup. The null menu means a right-click shows nothing.
        /// </summary>
        private void onUnauthorized()
        {
            //sender events
            icon.MouseClick -= icon_MouseClick;
            icon.BalloonTipClicked -= icon_BalloonTipClicked;
            icon.BalloonTipClosed -= icon_BalloonTipClosed;
            //receiver event
            App.getConnectionManager.ConnectionAbilityChanged -= ConnectionManager_ConnectionAbilityChanged;
            App.getConnectionManager.ConnectionStateChanged -= ConnectionManager_ConnectionStateChanged;
            App.getConnectionManager.CountriesUpdated -= ConnectionManager_CountriesUpdated;
            App.getConnectionManager.SelectCountryChanged -= ConnectionManager_SelectCountryChanged;

            icon.ContextMenuStrip = null;
            updateIconAndIconText();
        }

        private void ConnectionManager_ConnectionAbilityChanged()
        {
            // Both connect entries are enabled only when the ability is exactly AVAILABLE, and
            // every other value disables them.
            menuItemConnect.Enabled = App.getConnectionManager.getConnectionAbility == ConnectivityAbility.AVAILABLE;
            menuItemConnectTo.Enabled = App.getConnectionManager.getConnectionAbility == ConnectivityAbility.AVAILABLE;
        }

        private void ConnectionManager_ConnectionStateChanged()
        {
            updateConnectionState();
        }

        private void updateConnectionState()
        {
            // DISCONNECTING changes nothing, so the previous icon, text and animation stay until
            // DISCONNECTED arrives.
            switch (App.getConnectionManager.getConnectionState)
            {
                case ConnectionState.DISCONNECTED: setDisconnected(); break;
                case ConnectionState.CONNECTING: setConnecting(); break;
                case ConnectionState.CONNECTED: setConnected(); break;
                case ConnectionState.DISCONNECTING: break;
            }
        }

        private void setDisconnected()
        {
            connectionAnimationTimer.Stop();
            icon.Icon = Properties.Resources.tb_disconnected;
            icon.Text = string.Format("{0}\n{1}", App.NAME, Lang.current.disconnected);
            menuItemConnect.Text = Lang.current.connect;
        }

        private void setConnecting()
        {
            // No icon is set here; the first connecting frame appears on the first tick, about 100
            // ms later.
            connectionAnimationTimer.Start();
            // Country and server names can make this text long, so it goes through setIconText,
            // which truncates it.
            setIconText("{0}\n{1}\n{2}, {3}", App.NAME, Lang.current.connecting, App.getConnectionManager.getConnectingCountry.getName, App.getConnectionManager.getConnectingServer.name);
            menuItemConnect.Text = Lang.current.disconnect;
        }

        private void setConnected()
        {
            connectionAnimationTimer.Stop();
            icon.Icon = Properties.Resources.tb_connected;
            setIconText("{0}\n{1}\n{2}, {3}", App.NAME, Lang.current.connected, App.getConnectionManager.getConnectingCountry.getName, App.getConnectionManager.getConnectingServer.name);
            menuItemConnect.Text = Lang.current.disconnect;
        }

        private void ConnectionManager_CountriesUpdated()
        {
            updateCountries();
        }

        private void updateCountries()
        {
            // A null list means the countries are not loaded yet, so the submenu shows only the
            // disabled refreshing item.
            List<Country> countries = App.getConnectionManager.getCountries;
            if (countries == null)
            {
                menuItemConnectTo.DropDown.Items.Clear();
                menuItemConnectTo.DropDown.Items.Add(menuItemUpdating);
            }
            else
            {
                // This also removes the reused menuItemUpdating, which is added back the next time
                // the list is null.
                menuItemConnectTo.DropDown.Items.Clear();//You can clear items includes 'Updating...'
                Country selectedCountry = App.getConnectionManager.getSelectedCountry;
                bool isSelectedCountry;
                ToolStripMenuItem item;
                foreach (Country country in countries)
                {
                    isSelectedCountry = country == selectedCountry;
                    // UNAVAILABLE countries are left out of the submenu entirely rather than shown
                    // disabled.
                    if (country.type != CountryTypes.UNAVAILABLE)
                    {
                        item = new ToolStripMenuItem();
                        item.Name = country.code;
                        item.Tag = country;
                        item.Checked = isSelectedCountry;
                        item.Font = isSelectedCountry ? BOLD_MENU_ITEM_FONT : menu.Font;
                        // ResourceManager.GetObject returns null for a code with no resource, and
                        // then the item simply has no image.
                        item.Image = (Bitmap)Properties.Resources.ResourceManager.GetObject(country.code);
                        item.Text = country.getName;
                        menuItemConnectTo.DropDown.Items.Add(item);
                    }
                }
            }
        }

        private void ConnectionManager_SelectCountryChanged(bool _isManual)
        {
            updateSelectedCountry();
        }

        private void updateSelectedCountry()
        {
            Country selectedCountry = App.getConnectionManager.getSelectedCountry;
            // With no selection, the Connect image and the check marks keep their previous state.
            if (selectedCountry != null)
            {
                menuItemConnect.Image = (Bitmap)Properties.Resources.ResourceManager.GetObject(selectedCountry.code);
                bool isSelected;
                foreach (ToolStripMenuItem item in menuItemConnectTo.DropDown.Items)
                {
                    // Tag is typed as object, so == compares references, and only the same Country
                    // instance that updateCountries stored matches.
                    isSelected = (item.Tag == selectedCountry);
                    item.Checked = isSelected;
                    item.Font = isSelected ? BOLD_MENU_ITEM_FONT : menu.Font;
                }
            }
        }

        private void icon_MouseClick(object sender, MouseEventArgs e)
        {
            // Any button except right toggles the main window; a right-click is left to the
            // context menu.
            if (e.Button != System.Windows.Forms.MouseButtons.Right)
                MainWindow.openOrClose();
        }

        private void icon_BalloonTipClicked(Object sender, EventArgs e)
        {
            // Runs the callback stored by the most recent showNotify.
            Invoker.Invoke(onBalloonTipClicked);
        }

        private void icon_BalloonTipClosed(Object sender, EventArgs e)
        {
            // Clearing the callback here keeps a later balloon shown without one from reusing an
            // older callback.
            onBalloonTipClicked = null;
        }

        private void menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == menuItemConnect)
            {
                App.getConnectionManager.connectOrDisconnect();
            }
            else if (e.ClickedItem == menuItemShowMainWindow)
            {
                MainWindow.openSingleInstance();
            }
            else if (e.ClickedItem == menuItemShowConnectionDetails)
            {
                ConnectionDetailsWindow.openSingleInstance();
            }
            else if (e.ClickedItem == menuItemShowSettingsWindow)
            {
                SettingsWindow.openSingleInstance();
            }
            else if (e.ClickedItem == menuItemExitApplication)
            {
                App.close();
            }
        }

        private void menuItemConnectTo_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Items without a Country tag, such as the refreshing entry, give null here, so
            // clicking them does nothing.
            Country countryAsTag = e.ClickedItem.Tag as Country;
            if (countryAsTag != null)
                App.getConnectionManager.setCountry(countryAsTag);
        }

        private void updateIconAndIconText()
        {
            // Stopping first matters: if the state is still CONNECTING, updateConnectionState
            // starts the timer again through setConnecting.
            connectionAnimationTimer.Stop();
            // No network takes precedence over authorization, so an unauthorized app without
            // network shows the no-network icon.
            if (!NetworkState.IsNetworkAvailable)
            {
                icon.Icon = Properties.Resources.tb_nonetwork;
                icon.Text = string.Format("{0} {1}\n{2}", App.NAME, App.VERSION, Lang.current.no_connection_to_internet);
            }
            else if (!App.getAuthManager.IsAuthorized)
            {
                icon.Icon = Properties.Resources.tb_loading;
                icon.Text = string.Format("{0} {1}\n{2}", App.NAME, App.VERSION, Lang.current.initialization);
            }
            else
            {
                updateConnectionState();
            }
        }

        private void setIconText(string format, params object[] args)
        {
            string text = string.Format(format, args);
            // The formatted text is cut to its first 63 characters; for example, an 80-character
            // text loses its last 17.
            if (text.Length > 63)
                icon.Text = text.Substring(0, 63);
            else
                icon.Text = text;
        }

        private void localize()
        {
            menuItemConnectTo.Text = Lang.current.connect_to;
            menuItemShowMainWindow.Text = Lang.current.open_main_mindow;
            menuItemShowConnectionDetails.Text = Lang.current.connection_details;
            menuItemShowSettingsWindow.Text = Lang.current.settings;
            menuItemExitApplication.Text = Lang.current.close_application;
            menuItemUpdating.Text = Lang.current.refreshing;
            // These refresh calls redraw the state text and the country names in the new language.
            // They run even before authorization and read from the connection manager.
            updateConnectionState();
            updateCountries();
            updateSelectedCountry();
        }

        public void showNotify(NotifyType _type, string _text, VoidHandler _onBalloonTipClicked = null, bool _force = false)
        {
            // _force shows the balloon even when the user has turned notifications off.
            if (!Settings.showNotifications && !_force)
                return;

            // A type outside the three cases keeps a timeout of 0 and no tooltip icon.
            int timeout = 0;
            ToolTipIcon tooltipIcon = ToolTipIcon.None;

            switch (_type)
            {
                case NotifyType.INFO: timeout = TIMEOUT_INFORMATION; tooltipIcon = ToolTipIcon.Info; break;
                case NotifyType.WARNING: timeout = TIMEOUT_WARNING; tooltipIcon = ToolTipIcon.Warning; break;
                case NotifyType.ERROR: timeout = TIMEOUT_ERROR; tooltipIcon = ToolTipIcon.Error; break;
            }
            // The callback is stored before the balloon is shown, so a click on this balloon finds
            // it already set.
            onBalloonTipClicked = _onBalloonTipClicked;
            icon.ShowBalloonTip(timeout, App.NAME, _text, tooltipIcon);
        }

    }
}
