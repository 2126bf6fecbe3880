/*
 * Describes a server built from string fields, plus one shared AUTO instance that stands for
 * automatic choice. Priority decides sort order, and load is shown as a percentage next to the
 * name.
 */
using Eldenix.utils;

namespace Eldenix.connection.models
{
    public class Server
    {
        public const string AUTO_ID = "AUTO";

        public readonly string id;
        public readonly string name;
        public readonly string ip;
        public readonly string port;
        public readonly int load;
        public readonly bool useAntiDPI;
        public readonly int priority = int.MaxValue;

        private Server()
        {
            id = AUTO_ID;
        }
        
        public Server(string _id, string _name, string _ip, string _port, string _priority, string _load,
            bool _useAntiDPI)
        {
            id = _id;
            name = _name;
            ip = _ip;
            port = _port;

            // TryParse leaves 0 on failure, so a missing or non-numeric priority is reset to
            // int.MaxValue and sorts after every parsed one.
            if (!int.TryParse(_priority, out priority)) {
                priority = int.MaxValue;
            }
            // A non-numeric load stays 0, and values above 100 are capped: "150" is shown as 100%.
            int.TryParse(_load, out load);

            if (load > 100) {
                load = 100;
            }
            
            useAntiDPI = _useAntiDPI;
        }

        public static readonly Server AUTO = new Server();

        public static bool isAuto(Server _server)
        {
            // Reference comparison, so only the shared AUTO instance matches, not another server
            // whose id is also "AUTO".
            return AUTO == _server;
        }

        public static int compareByPriority(Server s1, Server s2)
        {
            // A server with the AUTO id sorts ahead of the other. Otherwise priorities 3 and 7
            // give -4, so the first server comes first.
            if (s1.id == AUTO_ID) {
                return -1;
            }

            if (s2.id == AUTO_ID) {
                return 1;
            }
            
            return s1.priority - s2.priority;
        }
        
        public override string ToString()
        {
            if (id == AUTO_ID) {
                return Lang.current.auto;
            }

            return string.Format("{0} ({1}%)", name, load);
        }
    }
}
