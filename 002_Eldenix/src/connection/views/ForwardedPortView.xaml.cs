/*
 * Shows a forwarded port's IP and its ToString text in two text boxes. A double-click on either
 * box selects all of its text, so it can be copied in one step.
 */
using System.Windows;
using System.Windows.Input;
using Eldenix.connection.models;
using Eldenix.utils;
using Eldenix.views;

namespace Eldenix.connection.views
{
    public partial class ForwardedPortView : BaseUserControl
    {
        public ForwardedPortView(ForwardedPort _forwardedPort) {
            InitializeComponent();
            textIp.Text = _forwardedPort.ip;
            textPorts.Text = _forwardedPort.ToString();
        }

        private void textIp_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            textIp.SelectAll();
        }

        private void textPorts_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            textPorts.SelectAll();
        }
    }
}
