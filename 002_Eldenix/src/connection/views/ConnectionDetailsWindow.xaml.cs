/*
 * Shows a single connection-details window with the current connection state, a statistics tab and
 * a connection log tab. The constructor wires app-wide events to the tabs and to its own state
 * label, sets the label once and replays the log items already recorded. OnClosing unhooks the
 * same handlers and clears the static instance, so the next openSingleInstance builds a new
 * window.
 */
using Eldenix.log;
using Eldenix.log.models;
using Eldenix.utils;
using Eldenix.views;
using System.Windows;
using System.Windows.Controls;

namespace Eldenix.connection.views
{
    public partial class ConnectionDetailsWindow : BaseWindow
    {
        /// <summary>
        /// Holds the open window; it is set by openSingleInstance and cleared on closing.
        /// </summary>
        private static ConnectionDetailsWindow instance;

        public ConnectionDetailsWindow()
        {
            InitializeComponent();

            // Each subscription here has a matching removal in OnClosing; adding one without the
            // other leaves the handler attached to the long-lived managers after the window
            // closes.
            App.getConnectionManager.ConnectionStateChanged += tabStatistic.ConnectionManager_ConnectionStateChanged;
            App.getConnectionManager.ConnectionStateChanged += ConnectionManager_ConnectionStateChanged;
            App.getConnectionStatisticManager.StatisticUpdated += tabStatistic.ConnectionStatisticManager_StatisticUpdated;
            App.getConnectionManager.ForwardedPortsUpdated += tabStatistic.ConnectionManager_ForwardedPortsUpdated;
            Log.NewConnectionLogItem += tabConnectionLog.Log_NewConnectionLogItem;

            // The state event fires only on changes, so the label is set once here for the current
            // state.
            this.updateConnectionState();

            foreach (var i in Log.getConnectionLogItems)
            {
                this.tabConnectionLog.addConnectionLogItem(i);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cleared so that a closed window, which WPF cannot show again, is not reused.
            ConnectionDetailsWindow.instance = null;
            App.getConnectionManager.ConnectionStateChanged -= tabStatistic.ConnectionManager_ConnectionStateChanged;
            App.getConnectionManager.ConnectionStateChanged -= ConnectionManager_ConnectionStateChanged;
            App.getConnectionStatisticManager.StatisticUpdated -= tabStatistic.ConnectionStatisticManager_StatisticUpdated;
            App.getConnectionManager.ForwardedPortsUpdated -= tabStatistic.ConnectionManager_ForwardedPortsUpdated;
            Log.NewConnectionLogItem -= tabConnectionLog.Log_NewConnectionLogItem;
        }

        private void ConnectionManager_ConnectionStateChanged()
        {
            this.updateConnectionState();
        }


        /// <summary>
        /// Same as openSingleInstance, but discards the returned window.
        /// </summary>
        public static void openSingleInstanceSimple()
        {
            ConnectionDetailsWindow.openSingleInstance();
        }

        public static ConnectionDetailsWindow openSingleInstance()
        {
            if (ConnectionDetailsWindow.instance == null)
                ConnectionDetailsWindow.instance = new ConnectionDetailsWindow();

            // Activate brings an already open window to the front.
            ConnectionDetailsWindow.instance.Show();
            ConnectionDetailsWindow.instance.Activate();

            return ConnectionDetailsWindow.instance;
        }


        private void updateConnectionState()
        {
            // Only CONNECTED is drawn in green; a state outside these four leaves the label
            // unchanged.
            switch (App.getConnectionManager.getConnectionState)
            {
                case ConnectionState.DISCONNECTED:
                    this.textConnectionState.Text = Lang.current.disconnected;
                    this.textConnectionState.Foreground = DefaultBrushes.black;
                    break;
                case ConnectionState.CONNECTING:
                    this.textConnectionState.Text = Lang.current.connecting;
                    this.textConnectionState.Foreground = DefaultBrushes.black;
                    break;
                case ConnectionState.CONNECTED:
                    this.textConnectionState.Text = Lang.current.connected;
                    this.textConnectionState.Foreground = DefaultBrushes.green;
                    break;
                case ConnectionState.DISCONNECTING:
                    this.textConnectionState.Text = Lang.current.disconnecting;
                    this.textConnectionState.Foreground = DefaultBrushes.black;
                    break;
            }
        }

        protected override void OnLocalized()
        {
            // The title and tab headers are taken from the current language strings.
            this.Title = Lang.current.connection_details;

            this.tabItemStatistic.Header = Lang.current.statistics;
            this.tabItemConnectionLog.Header = Lang.current.connection_log;
        }
    }
}
