/*
 * The client's start: creates the managers in the order their constructors need them, the tray
 * icon included, and signs in last. The tray keeps the program alive; close is the one way out.
 * The argument "-api_url URL" points the client at another backend address.
 */
using System;
using System.Windows;
using Eldenix.api;
using Eldenix.auth;
using Eldenix.connection;
using Eldenix.help;
using Eldenix.log;
using Eldenix.payment;
using Eldenix.settings;
using Eldenix.updates;
using Eldenix.utils;

namespace Eldenix
{
    public partial class App : Application
    {
        public const string NAME = "Eldenix";
        public const string VERSION = "3.3";

        private const string API_URL_ARGUMENT = "-api_url";

        public static int OS_VERSION_CODE
        {
            get { return Environment.OSVersion.Version.Major * 10 + Environment.OSVersion.Version.Minor; }
        }

        public static bool IS_WINDOWS_7
        {
            get { return Environment.OSVersion.Version >= new Version(6, 1); }
        }

        private static Api api;
        private static AuthManager authManager;
        private static SettingsManager settingsManager;
        private static ConnectionManager connectionManager;
        private static ConnectionStatisticManager connectionStatisticManager;
        private static PaymentManager paymentManager;
        private static HelpManager helpManager;
        private static UpdateManager updateManager;
        private static Taskbar taskbar;
        private static bool isClosing;

        public static Api getApi { get { return api; } }
        public static AuthManager getAuthManager { get { return authManager; } }
        public static SettingsManager getSettingsManager { get { return settingsManager; } }
        public static ConnectionManager getConnectionManager { get { return connectionManager; } }
        public static ConnectionStatisticManager getConnectionStatisticManager { get { return connectionStatisticManager; } }
        public static PaymentManager getPaymentManager { get { return paymentManager; } }
        public static HelpManager getHelpManager { get { return helpManager; } }
        public static UpdateManager getUpdateManager { get { return updateManager; } }
        public static Taskbar getTaskbar { get { return taskbar; } }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            int apiUrlPos = Array.IndexOf(e.Args, API_URL_ARGUMENT);
            if (apiUrlPos != -1 && apiUrlPos + 1 < e.Args.Length)
            {
                Settings.useCustomApiUrl = true;
                Settings.customApiUrl = e.Args[apiUrlPos + 1];
            }

            api = new Api();
            authManager = new AuthManager();
            settingsManager = new SettingsManager();
            connectionManager = new ConnectionManager();
            connectionStatisticManager = new ConnectionStatisticManager();
            paymentManager = new PaymentManager();
            helpManager = new HelpManager();
            updateManager = new UpdateManager();
            taskbar = new Taskbar();

            connectionManager.ConnectionAbilityChanged += ConnectionManager_ConnectionAbilityChanged;
            authManager.authorize();
        }

        private static void ConnectionManager_ConnectionAbilityChanged()
        {
            if (authManager.IsAuthorized && connectionManager.getConnectionAbility == ConnectivityAbility.AVAILABLE)
            {
                connectionManager.ConnectionAbilityChanged -= ConnectionManager_ConnectionAbilityChanged;
                if (Settings.autoconnect)
                {
                    connectionManager.connect();
                }
            }
        }

        public static void close()
        {
            if (isClosing)
            {
                return;
            }
            isClosing = true;

            connectionManager.disconnect();
            Settings.save();
            ApiEndpointsManager.save();
            taskbar.dispose();
            Log.flushErrorLog();

            Current.Shutdown();
        }
    }
}
