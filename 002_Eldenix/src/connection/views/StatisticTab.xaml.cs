/*
 * Displays live connection statistics: two rate diagrams, byte totals, current and peak rates,
 * connection details and the forwarded-port list. The constructor builds the diagrams, replays the
 * rate history kept by the statistic manager into them, then fills every section once, so a tab
 * created mid-session starts with past data. After that, the three public handlers, called from
 * outside on manager events, each refresh one section. The connection state decides whether detail
 * fields are blanked, filled from settings or filled from timing data.
 */
using Eldenix.connection.models;
using Eldenix.utils;
using Eldenix.views;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Eldenix.connection.views
{
    public partial class StatisticTab : BaseUserControl
    {
        private readonly Diagram diagramReceive;
        private readonly Diagram diagramSend;

        public StatisticTab()
        {
            InitializeComponent();

            // Receive is drawn in green and send in blue; both pass the same black and light gray
            // brushes and the same false flag.
            diagramReceive = new Diagram(canvasReceived, DefaultBrushes.green, Brushes.Black, DefaultBrushes.lightGray, false);
            diagramSend = new Diagram(canvasSend, DefaultBrushes.blue, Brushes.Black, DefaultBrushes.lightGray, false);

            // The diagrams are cleared, then the stored history is added one value per entry in
            // stored order.
            diagramReceive.clear();
            diagramSend.clear();

            foreach (long _rate in App.getConnectionStatisticManager.receiveRateStatistic)
            {
                diagramReceive.addValue(_rate);
            }
            foreach (long _rate in App.getConnectionStatisticManager.sendRateStatistic)
            {
                diagramSend.addValue(_rate);
            }

            // Fills every section from current manager state instead of waiting for the first
            // event.
            updateConnectionState();
            updateStatistics();
            updateForwardedPorts();
        }

        public void ConnectionManager_ConnectionStateChanged()
        {
            // A new connection starts a new rate history.
            if (App.getConnectionManager.getConnectionState == ConnectionState.CONNECTED)
            {
                diagramReceive.clear();
                diagramSend.clear();
            }
            // The detail fields are refreshed in every state, but the diagrams reset only on
            // entering CONNECTED.
            updateConnectionState();
        }

        public void ConnectionStatisticManager_StatisticUpdated()
        {
            updateStatistics();
        }

        public void ConnectionManager_ForwardedPortsUpdated()
        {
            updateForwardedPorts();
        }

        /// <summary>
        /// DISCONNECTED and DISCONNECTING show zero rates and a dash in each detail field.
        /// CONNECTING fills protocol, the anti-DPI yes/no and the server address from settings and
        /// the connecting server. Any other state, such as CONNECTED, leaves these fields
        /// unchanged, and updateStatistics then fills the start date and duration.
        /// </summary>
        private void updateConnectionState()
        {
            switch (App.getConnectionManager.getConnectionState)
            {
                case ConnectionState.DISCONNECTED:
                case ConnectionState.DISCONNECTING:
                    txtReceiveRate.Text = ByteSize.speedToString(0);
                    txtSendRate.Text = ByteSize.speedToString(0);
                    txtConnectionStartDate.Text = "-";
                    txtDuration.Text = "-";
                    txtProto.Text = "-";
                    txtAntidpi.Text = "-";
                    txtServerIp.Text = "-";

                    break;
                case ConnectionState.CONNECTING:
                    txtProto.Text = settings.Settings.protocol.ToString();
                    txtAntidpi.Text = (settings.Settings.useAntiDPI ? Lang.current.yes : Lang.current.no);
                    txtServerIp.Text = App.getConnectionManager.getConnectingServer.ip;

                    break;
            }
        }

        /// <summary>
        /// Each call appends one point to each diagram, so the diagrams advance once per statistic
        /// update. Totals, current rates and peak rates are written in any state, but start date
        /// and duration only while CONNECTED.
        /// </summary>
        private void updateStatistics()
        {
            ConnectionStatisticManager statistics = App.getConnectionStatisticManager;

            diagramReceive.addValue(statistics.receiveRate);
            diagramSend.addValue(statistics.sendRate);

            txtReceived.Text = ByteSize.bytesToString(statistics.bytesReceived);
            txtSent.Text = ByteSize.bytesToString(statistics.bytesSent);

            txtReceiveRate.Text = ByteSize.speedToString(statistics.receiveRate);
            txtSendRate.Text = ByteSize.speedToString(statistics.sendRate);

            txtMaxReceiveRate.Text = ByteSize.speedToString(statistics.maxReceiveRate);
            txtMaxSendRate.Text = ByteSize.speedToString(statistics.maxSendRate);

            if (App.getConnectionManager.getConnectionState == ConnectionState.CONNECTED)
            {
                txtConnectionStartDate.Text = statistics.timeOfConnectionStart.ToString("yyyy-MM-dd HH:mm:ss");
                txtDuration.Text = statistics.getConnectionDuration;
            }
        }

        /// <summary>
        /// A null list means the forwardings are not known yet, so the progress bar replaces the
        /// list. Otherwise the list is rebuilt from scratch with one ForwardedPortView per port,
        /// and an empty list shows an empty box.
        /// </summary>
        private void updateForwardedPorts()
        {
            List<ForwardedPort> forwardings = App.getConnectionManager.getForwardings;
            if (forwardings != null)
            {
                lineProgressBar.Visibility = Visibility.Collapsed;
                listBoxForwardedPorts.Visibility = Visibility.Visible;

                listBoxForwardedPorts.Items.Clear();
                foreach (ForwardedPort forwarding in forwardings)
                {
                    listBoxForwardedPorts.Items.Add(new ForwardedPortView(forwarding));
                }
            }
            else
            {
                lineProgressBar.Visibility = Visibility.Visible;
                listBoxForwardedPorts.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Ends by re-running updateConnectionState so the anti-DPI yes/no text, which comes from
        /// the current language, is rewritten when the state is CONNECTING.
        /// </summary>
        protected override void OnLocalized()
        {
            groupBoxConnectionDetails.Header = Lang.current.connection_details;
            textReceived.Text = Lang.current.received;
            textSent.Text = Lang.current.sent;
            textReceiveRate.Text = Lang.current.rate;
            textSendRate.Text = Lang.current.rate;
            textMaxReceiveRate.Text = Lang.current.max_rate;
            textMaxSendRate.Text = Lang.current.max_rate;
            textConnectionStartDate.Text = Lang.current.connection_start_date;
            textDuration.Text = Lang.current.duration;
            textProto.Text = Lang.current.connection_protocol;
            textAntidpi.Text = Lang.current.use_antidpi;
            textServerIp.Text = Lang.current.server_ip;

            groupBoxForwardedPorts.Header = Lang.current.forwarded_ports;

            updateConnectionState();
        }
    }
}
