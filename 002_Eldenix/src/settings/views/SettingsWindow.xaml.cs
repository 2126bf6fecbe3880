/*
 * Hosts the settings tabs in one window that is opened through openSingleInstance and kept in a
 * static field while open. On construction the account and port-forwarding tabs are subscribed to
 * events of the app's payment and settings managers, and every tab is filled from Settings.
 * OnClosed clears the static field and removes the same subscriptions. OK writes the main,
 * connection and proxy tabs back and saves, Cancel leaves Settings untouched, and restore-defaults
 * resets Settings and refreshes the tabs.
 */
using Eldenix.views;
using System;
using System.Windows.Controls;
using System.Windows;

namespace Eldenix.settings.views
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : BaseWindow
    {
        /// <summary>
        /// Set while a window is open and cleared in OnClosed; openSingleInstance uses it to choose
        /// between creating a window and activating the existing one.
        /// </summary>
        private static SettingsWindow instance;

        public SettingsWindow()
        {
            InitializeComponent();
            // The tab handlers are attached to app-wide managers, so each one here has a matching
            // removal in OnClosed; without it the managers would keep calling into tabs of a
            // closed window.
            App.getPaymentManager.LinkedAccountsUpdated += tabAccount.PaymentManager_LinkedAccountsUpdated;
            App.getPaymentManager.AccountLinked += tabAccount.PaymentManager_AccountLinked;
            App.getPaymentManager.AccountLinkFailed += tabAccount.PaymentManager_AccountLinkFailed;
            App.getPaymentManager.AccountUnlinked += tabAccount.PaymentManager_AccountUnlinked;
            App.getPaymentManager.AccountUnlinkFailed += tabAccount.PaymentManager_AccountUnlinkFailed;
            App.getSettingsManager.PortForwardings += tabPortForwardings.SettingsManager_PortForwardings;
            App.getSettingsManager.PortForwardingAdded += tabPortForwardings.SettingsManager_PortForwardingAdded;
            App.getSettingsManager.PortForwardingAddFailed += tabPortForwardings.SettingsManager_PortForwardingAddFailed;
            App.getSettingsManager.PortForwardingEdit += tabPortForwardings.SettingsManager_PortForwardingEdit;
            App.getSettingsManager.PortForwardingEditFailed += tabPortForwardings.SettingsManager_PortForwardingEditFailed;
            App.getSettingsManager.PortForwardingRemoved += tabPortForwardings.SettingsManager_PortForwardingRemoved;
            App.getSettingsManager.PortForwardingRemoveFailed += tabPortForwardings.SettingsManager_PortForwardingRemoveFailed;
            
            // Runs after InitializeComponent so the tab controls already exist.
            setControlStateFromSettings();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Clearing the field lets the next openSingleInstance call build a fresh window.
            instance = null;
            
            App.getPaymentManager.LinkedAccountsUpdated -= tabAccount.PaymentManager_LinkedAccountsUpdated;
            App.getPaymentManager.AccountLinked -= tabAccount.PaymentManager_AccountLinked;
            App.getPaymentManager.AccountLinkFailed -= tabAccount.PaymentManager_AccountLinkFailed;
            App.getPaymentManager.AccountUnlinked -= tabAccount.PaymentManager_AccountUnlinked;
            App.getPaymentManager.AccountUnlinkFailed -= tabAccount.PaymentManager_AccountUnlinkFailed;
            App.getSettingsManager.PortForwardings -= tabPortForwardings.SettingsManager_PortForwardings;
            App.getSettingsManager.PortForwardingAdded -= tabPortForwardings.SettingsManager_PortForwardingAdded;
            App.getSettingsManager.PortForwardingAddFailed -= tabPortForwardings.SettingsManager_PortForwardingAddFailed;
            App.getSettingsManager.PortForwardingEdit -= tabPortForwardings.SettingsManager_PortForwardingEdit;
            App.getSettingsManager.PortForwardingEditFailed -= tabPortForwardings.SettingsManager_PortForwardingEditFailed;
            App.getSettingsManager.PortForwardingRemoved -= tabPortForwardings.SettingsManager_PortForwardingRemoved;
            App.getSettingsManager.PortForwardingRemoveFailed -= tabPortForwardings.SettingsManager_PortForwardingRemoveFailed;
        }
        
        private void buttonRestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(Eldenix.utils.Lang.current.warning_default_settings, Eldenix.utils.Lang.current.warning, MessageBoxButton.YesNo, MessageBoxImage.Warning);
            
            // On Yes, Settings is reset first and the tabs are then refilled from it, so the
            // controls show the defaults.
            if(result == MessageBoxResult.Yes)
            {
                Settings.setSettingsToDefault();
                setControlStateFromSettings();
            }
        }
        
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult ends the modal ShowDialog with true; the tab values are then
            // written to Settings and saved.
            this.DialogResult = true;
            setSettingsFromControlState();
        }
        
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Ends the dialog with false without reading the controls, so edits made in the tabs
            // are dropped.
            this.DialogResult = false;
        }

        public static void openSingleInstance()
        {
            // ShowDialog is modal and returns only after the window closes, by which time OnClosed
            // has reset instance to null. A call made while a window is still open only brings it
            // to the front.
            if (instance == null)
            {
                instance = new SettingsWindow();
                instance.ShowDialog();
            }
            else
            {
                instance.Activate();
            }
        }

        private void setControlStateFromSettings()
        {
            // Every tab, including account and port forwardings, is refreshed from Settings.
            tabMain.setControlsStateFromSettings();
            tabAccount.setControlsStateFromSettings();
            tabConnection.setControlsStateFromSettings();
            tabProxy.setControlsStateFromSettings();
            tabPortForwardings.setControlsStateFromSettings();
        }

        private void setSettingsFromControlState()
        {
            // Only the main, connection and proxy tabs are read back. Settings.save runs last, so
            // it persists the changes of all three together.
            tabMain.setSettingsFromControlState();
            tabConnection.setSettingsFromControlState();
            tabProxy.setSettingsFromControlState();
            Settings.save();
        }
        
        protected override void OnLocalized()
        {
            // Sets the title, the tab headers and the restore and cancel button texts from the
            // current language.
            Title = Eldenix.utils.Lang.current.settings;
            tabItemMain.Header = Eldenix.utils.Lang.current.settings_main;
            tabItemAccount.Header = Eldenix.utils.Lang.current.settings_account;
            tabItemConnection.Header = Eldenix.utils.Lang.current.settings_connection;
            tabItemProxy.Header = Eldenix.utils.Lang.current.proxy_settings;
            tabItemPortForwardings.Header = Eldenix.utils.Lang.current.settings_portforwarding;
            buttonRestoreDefaults.Content = Eldenix.utils.Lang.current.restore_defaults;
            buttonCancel.Content = Eldenix.utils.Lang.current.cancel;
        }
    }
}
