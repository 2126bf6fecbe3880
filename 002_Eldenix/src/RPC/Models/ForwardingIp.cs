/*
 * Forwarding entry pairing an IP with incoming and outgoing ports; portsToString joins them with
 * an arrow, so ports 8080 and 80 give 8080→80.
 */
namespace Eldenix.RPC.Models {
    public class ForwardingIp {
        public readonly string ip;
        public readonly string inPort;
        public readonly string outPort;

        public ForwardingIp(string _ip, string _inPort, string _outPort) {
            this.ip = _ip;
            this.inPort = _inPort;
            this.outPort = _outPort;
        }

        public string portsToString() {
            return string.Format("{0}→{1}", inPort, outPort);
        }
    }
}
