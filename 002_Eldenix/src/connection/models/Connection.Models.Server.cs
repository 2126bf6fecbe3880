/*
 * Server entry built from strings. Priority and load become bounded integers. The shared AUTO
 * entry has an empty id, address and port. ToString gives AUTO a localized label and shows every
 * other server with its load.
 */
using Eldenix.Utils;

namespace Eldenix.Connection.Models {
    public class Server {

        public const string AUTO_NAME = "AUTO";
        public readonly static Server AUTO = new Server(string.Empty, AUTO_NAME, string.Empty, string.Empty, "-1", "-1", false);

        public readonly string id;
        public readonly string name;
        public readonly string ip;
        public readonly string port;
        public readonly int priority;
        public readonly int load;
        public readonly bool useAntiDPI;

        public Server(string _id, string _name, string _ip, string _port,
                      string _priority, string _load, bool _useAntiDPI) {

      id = _id;
      name = _name;
      port = _port;
      ip = _ip;
            // Unparsable priority becomes int.MaxValue, unparsable load becomes 0, and load above
            // 100 is capped, so '150' gives 100; AUTO's '-1' values stay -1.
            if (!int.TryParse(_priority, out priority)) {
                priority = int.MaxValue;
            }
            int.TryParse(_load, out load);
            if (load > 100) {
                load = 100;
            }
            useAntiDPI = _useAntiDPI;
        }

        public override string ToString() {
            if (name == AUTO_NAME) {
                return Lang.current.auto;
            } else {
                // Any server named AUTO shows the localized label; others print as, for example,
                // 'Alpha (42%)'.
                return string.Format("{0} ({1}%)", name, load);
            }
        }
    }

}
