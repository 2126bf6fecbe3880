/*
 * Shows one forwarded IP entry: the constructor loads the XAML, keeps the model, then fills the IP
 * and port text from it.
 */
using Eldenix.RPC.Models;
using Eldenix.Utils;
using System.Windows.Controls;

namespace Eldenix.RPC.Views
{
    public partial class ForwardingIpView : BaseUserControl
    {
        public readonly ForwardingIp model;

        public ForwardingIpView(ForwardingIp _model)
        {
            this.InitializeComponent();

            this.model = _model;

            this.text_ip.Text = this.model.ip;
            this.text_ports.Text = this.model.portsToString();
        }
    }
}
