/*
 * Edits the client's stored preferences in a modal dialog: init copies Pref values into the
 * controls, and store writes them back only when the window closes with a true DialogResult.
 * Linked accounts and forwarded ports are loaded through the LinkedAccountController and
 * ForwardingPortController singletons. Each controller raises BeginRefresh and EndRefresh, which
 * this window turns into a loading blocker and then a filled list. The constructor subscribes to
 * those events before init starts the first refreshes, and OnClosed removes the subscriptions so
 * the singletons stop calling into a closed window.
 */
using System;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eldenix.RPC;
using Eldenix.RPC.Controllers;
using Eldenix.Utils;
using Eldenix.Windows;

namespace Eldenix.Preferences
{
    public partial class PreferencesWindow : BaseWindow
    {
        /// <summary>
        /// A regex that matches one or more digits
        /// </summary>
        private readonly Regex DIGITS = new Regex("[0-9]+");

        /// <summary>
        /// Row height used when at least one linked account exists, so the linked list takes the
        /// remaining space; endRefreshLinkAccounts swaps it with a default GridLength when the list
        /// is empty.
        /// </summary>
        private GridLength oneStar = new GridLength(1, GridUnitType.Star);

        /// <summary>
        /// Subscriptions come before init because init calls refresh on both controllers, and their
        /// begin and end notifications must reach this window's handlers.
        /// </summary>
        public PreferencesWindow()
        {
            InitializeComponent();
            LinkedAccountController.getInstance.BeginRefresh += beginRefreshLinkAccounts;
            LinkedAccountController.getInstance.EndRefresh += endRefreshLinkAccounts;
            ForwardingPortController.getInstance.BeginRefresh += beginRefreshPortForwarding;
            ForwardingPortController.getInstance.EndRefresh += endRefreshPortForwarding;
            init();
        }

        /// <summary>
        /// Settings are stored only for a true DialogResult; false from Cancel and null from
        /// closing by other means both discard the edits.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (DialogResult ?? false)
            {
                store();
            }
            // Detaching here stops the singleton controllers from holding this window and updating
            // its controls after it has closed.
            LinkedAccountController.getInstance.BeginRefresh -= beginRefreshLinkAccounts;
            LinkedAccountController.getInstance.EndRefresh -= endRefreshLinkAccounts;
            ForwardingPortController.getInstance.BeginRefresh -= beginRefreshPortForwarding;
            ForwardingPortController.getInstance.EndRefresh -= endRefreshPortForwarding;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, so OnClosed then
            // runs store.
            DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btn_restore_defaults_Click(object sender, RoutedEventArgs e)
        {
            // Answering No leaves everything unchanged; Yes resets the preferences and reloads
            // every control from the reset values.
            if (MessageBox.Show(
                Lang.current.warning_default_settings, 
                Lang.current.warning, 
                MessageBoxButton.YesNo, 
                MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                return;
            }

            Pref.restoreDefaults();
            init();
        }

        /// <summary>
        /// Init window controls with default values
        /// </summary>
        private void init()
        {
            //main settings
            foreach (ComboBoxItem cbi in cmb_main_lang.Items)
            {
                // Selects the item whose Tag equals the current language code; if no item matches,
                // the selection is left as it was.
                if (cbi.Tag.ToString() == Lang.current.lang_code)
                {
                    cmb_main_lang.SelectedItem = cbi;
                    break;
                }
            }
            chk_main_autorun.IsChecked = Pref.autorun;
            chk_main_autoconnect.IsChecked = Pref.autoconnect;
            chk_main_show_main.IsChecked = Pref.showMainOnStart;
            chk_main_show_notifications.IsChecked = Pref.showNotifications;

            //Account
            txt_account_username.Text = Pref.username;
            // Usernames containing "@eldenix" get the registration button in place of the change
            // password button, and all other usernames the reverse.
            if(Pref.username.Contains("@eldenix"))
            {
                btn_account_change_password.Visibility = Visibility.Collapsed;
                btn_account_registration.Visibility = Visibility.Visible;
            }
            else
            {
                btn_account_change_password.Visibility = Visibility.Visible;
                btn_account_registration.Visibility = Visibility.Collapsed;
            }

            // Starts a linked account reload; the blocker and the list are updated by the
            // BeginRefresh and EndRefresh handlers.
            LinkedAccountController.getInstance.refresh();

            //Proxy
            rdb_proxy_disabled.IsChecked = Pref.proxyState == ProxyState.DISABLED;
            rdb_proxy_system.IsChecked = Pref.proxyState == ProxyState.SYSTEM;
            rdb_proxy_manual.IsChecked = Pref.proxyState == ProxyState.MANUAL;
            txt_proxy_host.Text = Pref.proxyHost;
            txt_proxy_port.Text = Pref.proxyPort;
            txt_proxy_username.Text = Pref.proxyUsername;
            pwd_proxy_password.Password = Pref.proxyPassword;

            //Connection
            rdb_connection_proto_tcp.IsChecked = (Pref.protocol == Protocols.TCP);
            rdb_connection_proto_udp.IsChecked = (Pref.protocol == Protocols.UDP);
            chk_connection_shutdown_interface.IsChecked = Pref.shutdownInterface;
            //filling combo
            cmb_connection_interfaces.Items.Clear();
            // Only Ethernet and PPP adapters are offered, and the one whose name equals the saved
            // shutdownInterfaceName is selected.
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet || ni.NetworkInterfaceType == NetworkInterfaceType.Ppp)
                {
                    String itemname = ni.Name;
                    cmb_connection_interfaces.Items.Add(itemname);
                    if (itemname == Pref.shutdownInterfaceName)
                    {
                        cmb_connection_interfaces.SelectedItem = itemname;
                    }
                }
            }
            // When the saved name is not among the listed adapters, the first adapter is chosen so
            // a value is always selected if any exist.
            if (cmb_connection_interfaces.SelectedIndex == -1 && cmb_connection_interfaces.Items.Count > 0)
            {
                cmb_connection_interfaces.SelectedIndex = 0;
            }

            chk_connection_use_antidpi.IsChecked = Pref.useAntiDPI;
            chk_connection_disable_dns_filter.IsChecked = Pref.disableDnsFilter;

            // Called directly so the port list shows its loading blocker as soon as the request is
            // sent; it stays until endRefreshPortForwarding runs.
            beginRefreshPortForwarding();
            Rpc.rForwardingGetPorts();
        }

        /// <summary>
        /// Store window controls values to preference store
        /// </summary>
        private void store()
        {
            //main
            string langCode = (cmb_main_lang.SelectedItem as ComboBoxItem).Tag.ToString();
            // The language is reloaded only when the chosen code differs from the saved one.
            if (Pref.lang != langCode)
            {
                Lang.load(langCode);
            }

            //autorun
            Pref.autorun = chk_main_autorun.IsChecked.Value;
            // Registry failures are swallowed, so the autorun flag and the remaining settings are
            // still stored even if the Run entry cannot be written or removed.
            try
            {
                if (Pref.autorun)
                {
                    // Enabling writes this assembly's path under the current user's Run key with
                    // the value name Eldenix.
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Run", "Eldenix", this.GetType().Assembly.Location);
                }
                else
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    // Passing false makes deletion a no-op when the value does not exist, so
                    // disabling autorun twice does not throw.
                    key.DeleteValue("Eldenix", false);
                    key.Close();
                }
            }
            catch { }

            Pref.autoconnect = chk_main_autoconnect.IsChecked.Value;
            Pref.showMainOnStart = chk_main_show_main.IsChecked.Value;
            Pref.showNotifications = chk_main_show_notifications.IsChecked.Value;

            //proxy
            if (rdb_proxy_disabled.IsChecked ?? false)
            {
                Pref.proxyState = ProxyState.DISABLED;
                Pref.setDisabledProxy();
            }
            else if (rdb_proxy_system.IsChecked ?? false)
            {
                Pref.proxyState = ProxyState.SYSTEM;
                Pref.setSystemProxy();
            }
            else
            {
                Pref.proxyState = ProxyState.MANUAL;
                Pref.setManualProxy(txt_proxy_host.Text, txt_proxy_port.Text, txt_proxy_username.Text, pwd_proxy_password.Password);
            }

            //connection
            if (rdb_connection_proto_tcp.IsChecked ?? false)
            {
                Pref.protocol = Protocols.TCP;
            }
            else if (rdb_connection_proto_udp.IsChecked ?? false)
            {
                Pref.protocol = Protocols.UDP;
            }
            Pref.shutdownInterface = chk_connection_shutdown_interface.IsChecked.Value;
            // With no adapter selected, for example when none are listed, the saved name becomes
            // an empty string.
            Pref.shutdownInterfaceName = (cmb_connection_interfaces.SelectedItem != null) ? cmb_connection_interfaces.SelectedItem.ToString() : String.Empty;
            Pref.useAntiDPI = chk_connection_use_antidpi.IsChecked.Value;
            Pref.disableDnsFilter = chk_connection_disable_dns_filter.IsChecked.Value;

            // Persists only after every field above has been assigned.
            Pref.save();
        }

        /// <summary>
        /// Sets every caption, header and button text from the current language strings.
        /// </summary>
        protected override void Localize()
        {
            Title = Lang.current.settings;

            ti_main.Header = Lang.current.settings_main;
            grb_main_lang.Header = Lang.current.interface_language;
            grb_main_options.Header = Lang.current.options;
            chk_main_autorun.Content = Lang.current.autorun_with_windows;
            chk_main_autoconnect.Content = Lang.current.autoconnect_on_startup;
            chk_main_show_main.Content = Lang.current.show_main_window_on_startup;
            chk_main_show_notifications.Content = Lang.current.show_notifications;

            ti_account.Header = Lang.current.settings_account;
            grb_account.Header = Lang.current.your_account;
            text_account_username.Text = Lang.current.username;
            btn_account_change_account.Content = Lang.current.change_account;
            btn_account_change_password.Content = Lang.current.change_password;
            btn_account_registration.Content = Lang.current.registration;
            grb_account_link.Header = Lang.current.link_accounts;
            text_account_link_your_code.Text = Lang.current.your_code;
            text_account_link_code.Text = Lang.current.enter_code_to_link;
            btn_account_link.Content = Lang.current.link;
            text_account_link_list.Text = Lang.current.linked_accounts;
            btn_account_remove.Content = Lang.current.remove;
            btn_account_link_refresh.Content = Lang.current.refresh;
            text_account_link_blocker.Text = Lang.current.loading;

            ti_connection.Header = Lang.current.settings_connection;
            grb_proxy_settings.Header = Lang.current.proxy_settings;
            rdb_proxy_system.Content = Lang.current.use_system_proxy;
            rdb_proxy_disabled.Content = Lang.current.do_not_use_proxy;
            rdb_proxy_manual.Content = Lang.current.manual_proxy_setup;
            text_proxy_host.Text = Lang.current.host;
            text_proxy_port.Text = Lang.current.port;
            text_proxy_username.Text = Lang.current.username;
            text_proxy_password.Text = Lang.current.password;
            grb_connection_proto.Header = Lang.current.connection_protocol;
            grb_connection_control.Header = Lang.current.connection_control;
            chk_connection_shutdown_interface.Content = Lang.current.shutdown_network_interface;
            chk_connection_use_antidpi.Content = Lang.current.use_antidpi;
            chk_connection_disable_dns_filter.Content = Lang.current.disable_dns_filter;

            ti_port_forwarding.Header = Lang.current.settings_portforwarding;
            grb_port_forwarding_add_port.Header = Lang.current.add_port;
            text_port_forwarding_new.Text = Lang.current.enter_port_number;
            btn_port_forwarding_new.Content = Lang.current.add_port;
            grb_port_forwarding_available_ports.Header = Lang.current.available_ports;
            column_in_port.Header = Lang.current.in_port;
            column_out_port.Header = Lang.current.out_port;
            btn_port_forwarding_remove.Content = Lang.current.remove;
            btn_port_forwarding_edit.Content = Lang.current.edit;
            btn_port_forwarding_refresh.Content = Lang.current.refresh;
            text_port_forwarding_blocker.Text = Lang.current.loading;
            
            btn_restore_defaults.Content = Lang.current.restore_defaults;
            btn_cancel.Content = Lang.current.cancel;
        }

        /// <summary>
        /// Selects the whole content on focus so typing replaces the old value rather than
        /// appending to it.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).SelectAll();
            }
            else if (sender is PasswordBox)
            {
                (sender as PasswordBox).SelectAll();
            }
        }

        private void btn_account_changeaccount_Click(object sender, RoutedEventArgs e)
        {
            // The window is closed without storing before the application logs out.
            DialogResult = false;
            (App.Current as App).logout();
        }

        private void btn_account_change_password_Click(object sender, RoutedEventArgs e)
        {
            new ChangePasswordWindow().ShowDialog();
        }

        private void btn_account_registration_Click(object sender, RoutedEventArgs e)
        {
            // As with changing account, the dialog closes without saving before registration
            // starts.
            DialogResult = false;
            (App.Current as App).register();
        }

        private void btn_account_link_Click(object sender, RoutedEventArgs e)
        {
            // Surrounding whitespace is removed, and a blank code sends no link request.
            String token = txt_account_link_code.Text.Trim();
            if (!String.IsNullOrEmpty(token))
            {
                LinkedAccountController.getInstance.linkTo(token);
            }
        }

        private void lb_account_link_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Remove is enabled only while a linked account is selected.
            btn_account_remove.IsEnabled = lb_account_link_list.SelectedItem != null;
        }

        private void btn_account_remove_Click(object sender, RoutedEventArgs e)
        {
            if (lb_account_link_list.SelectedItem != null)
            {
                // List items are LinkedAccountView wrappers, so the underlying model is taken from
                // the view before unlinking.
                RPC.Models.LinkedAccount account = (lb_account_link_list.SelectedItem as RPC.Views.LinkedAccountView).model;
                LinkedAccountController.getInstance.unlink(account);
            }
        }

        private void btn_account_link_refresh_Click(object sender, RoutedEventArgs e)
        {
            LinkedAccountController.getInstance.refresh();
        }

        /// <summary>
        /// executed when linked accounts controller begins refresh
        /// </summary>
        private void beginRefreshLinkAccounts()
        {
            // Hidden rather than Collapsed keeps the content's layout space while the loading text
            // is shown.
            grd_account_link_content.Visibility = Visibility.Hidden;
            sp_account_link_blocker.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// executed when linked accounts controller end refresh
        /// </summary>
        private void endRefreshLinkAccounts()
        {
            // Rebuilds the list from scratch on every refresh, wrapping each account in a new view
            // so nothing from the previous load remains.
            txt_account_link_your_code.Text = LinkedAccountController.getInstance.getCode;
            lb_account_link_list.Items.Clear();
            foreach (RPC.Models.LinkedAccount account in LinkedAccountController.getInstance.getList)
            {
                lb_account_link_list.Items.Add(new RPC.Views.LinkedAccountView(account));
            }
            grd_account_link_content.Visibility = Visibility.Visible;
            sp_account_link_blocker.Visibility = Visibility.Hidden;
            // With linked accounts, the list is shown, its row stretches to fill the space and
            // code entry is hidden; with none, the list collapses, its row returns to the default
            // GridLength and code entry reappears.
            if (lb_account_link_list.Items != null && lb_account_link_list.Items.Count > 0)
            {
                grd_account_linked.Visibility = Visibility.Visible;
                row_account_link.Height = oneStar;
                sp_account_link_code.Visibility = Visibility.Collapsed;
            }
            else
            {
                grd_account_linked.Visibility = Visibility.Collapsed;
                row_account_link.Height = new GridLength();
                sp_account_link_code.Visibility = Visibility.Visible;
            }
        }

        private void txt_proxy_port_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text containing no digit: "7" is accepted, while "a" is blocked;
            // TextChanged then normalizes whatever reaches the box.
            if (!(DIGITS.IsMatch(e.Text)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Normalizes the port text to a number from 0 to 65535.
        /// </summary>
        private void txt_proxy_port_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txt = (sender as TextBox);
            int value = 0;
            // A failed parse leaves 0, so "" becomes "0" and "99999999999", which overflows int,
            // also becomes "0"; "0080" becomes "80".
            int.TryParse(txt.Text, out value);
            // Values above the highest port are clamped, so "70000" becomes "65535".
            if (value > 65535) value = 65535;
            txt.Text = value.ToString();
            // Replacing Text moves the caret, so it is put back at the end to let typing continue.
            txt.Select(txt.Text.Length, 0);
        }

        private void btn_port_forwarding_new_Click(object sender, RoutedEventArgs e)
        {
            // Passes the raw text to the controller; this handler performs no validation of the
            // port.
            ForwardingPortController.getInstance.newPort(txt_port_forwarding_new.Text);
        }

        private void lv_port_forwarding_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both Remove and Edit require a selected port.
            btn_port_forwarding_remove.IsEnabled = lv_port_forwarding_list.SelectedItem != null;
            btn_port_forwarding_edit.IsEnabled = lv_port_forwarding_list.SelectedItem != null;
        }

        private void btn_port_forwarding_remove_Click(object sender, RoutedEventArgs e)
        {
            if (lv_port_forwarding_list.SelectedItem != null)
            {
                RPC.Models.ForwardingPort item = lv_port_forwarding_list.SelectedItem as RPC.Models.ForwardingPort;
                ForwardingPortController.getInstance.remove(item);
            }
        }

        private void btn_port_forwarding_edit_Click(object sender, RoutedEventArgs e)
        {
            if (lv_port_forwarding_list.SelectedItem != null)
            {
                InputPortDialog dialog = new InputPortDialog();
                // Only an accepted dialog with a non-blank value changes the mapping; the selected
                // entry's inPort stays the same and only the outport is replaced.
                if (dialog.ShowDialog() ?? false)
                {
                    String outport = dialog.txt.Text.Trim();
                    if(!String.IsNullOrEmpty(outport))
                    {
                        RPC.Models.ForwardingPort item = lv_port_forwarding_list.SelectedItem as RPC.Models.ForwardingPort;
                        ForwardingPortController.getInstance.setPort(item.inPort, outport);
                    }
                }
            }
        }

        private void btn_port_forwarding_refresh_Click(object sender, RoutedEventArgs e)
        {
            // A manual refresh raises the same begin and end events as the initial load.
            ForwardingPortController.getInstance.refresh();
        }

        /// <summary>
        /// executed when port forwarding controller begins refresh
        /// </summary>
        private void beginRefreshPortForwarding()
        {
            grd_port_forwarding_content.Visibility = Visibility.Hidden;
            sp_port_forwarding_blocker.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// executed when port forwarding controller end refresh
        /// </summary>
        private void endRefreshPortForwarding()
        {
            // The list is bound directly to the controller's collection, which replaces any
            // previous source on each refresh.
            lv_port_forwarding_list.ItemsSource = ForwardingPortController.getInstance.getList;

            grd_port_forwarding_content.Visibility = Visibility.Visible;
            sp_port_forwarding_blocker.Visibility = Visibility.Hidden;
        }
    }
}
