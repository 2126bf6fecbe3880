/*
 * Immutable holder of four strings, key, ifconfig, remote and port, each set once by the
 * constructor and never parsed or checked.
 */
namespace Eldenix.Connection.Models {
    public class PresharedConfig {

        public readonly string key;
        public readonly string ifconfig;
        public readonly string remote;
        public readonly string port;

        public PresharedConfig(string _key, string _ifconfig, string _remote, string _port) {
            this.key = _key;
            this.ifconfig = _ifconfig;
            this.remote = _remote;
            this.port = _port;
        }
    }
}
