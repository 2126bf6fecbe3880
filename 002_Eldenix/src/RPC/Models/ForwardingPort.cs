/*
 * Incoming and outgoing port pair. The InPort and OutPort properties mirror the readonly fields
 * because WPF data binding reads properties, not fields.
 */
namespace Eldenix.RPC.Models {
    public class ForwardingPort {

        public readonly string inPort;
        public readonly string outPort;

        public string InPort {
            get { return this.inPort; }
        }
        public string OutPort {
            get { return this.outPort; }
        }

        public ForwardingPort(string _inPort, string _outPort) {
            this.inPort = _inPort;
            this.outPort = _outPort;
        }
    }
}
