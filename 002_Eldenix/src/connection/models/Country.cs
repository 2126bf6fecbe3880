/*
 * Models one entry of the location list: a real country whose servers are sorted by priority, a
 * country shown as unavailable, or the shared AUTO entry. It picks a best server by priority and
 * keeps the user's server choice. It also supplies the two list orders, which place AUTO first and
 * unavailable entries last.
 */
using Eldenix.utils;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Eldenix.connection.models {
    public class Country {
        public const string AUTO_CODE = "AUTO";

        public readonly string code;
        public readonly CountryTypes type;
        /// <summary>
        /// Int32.MaxValue means no usable priority. AUTO and unavailable entries keep it, so
        /// best-of searches skip them.
        /// </summary>
        public readonly int priority = Int32.MaxValue;
        public readonly List<Server> servers;
        public readonly bool isP2pAllowed;

        /// <summary>
        /// Starts as Server.AUTO. Setting null throws ArgumentException.
        /// </summary>
        private Server selectedServer = Server.AUTO;
        public Server getSelectedServer {
            get { return selectedServer; }
        }
        public Server setSelectedServer {
            set {
                if (value == null) {
                    throw new ArgumentException("Setting server must be not null");
                }
                selectedServer = value;
            }
        }

         public Server getBestServer {
            get {
                Server bestServer = null;
                int maxPriority = Int32.MaxValue;
                foreach (Server server in servers) {
                    // The lowest priority above zero wins, the first one wins on ties, and the
                    // result is null if none qualifies.
                    if (server.priority > 0 && server.priority < maxPriority) {
                        maxPriority = server.priority;
                        bestServer = server;
                    }
                }
                return bestServer;
            }
        }

        public BitmapImage getFlag {
            get { return ResourceLoader.loadFlag(code); }
        }

        public string getName {
            get {
                if (type != CountryTypes.AUTO) {
                    return CountryNameDecoder.getName(code);
                } else {
                    return Lang.current.auto;
                }
            }
        }

        public Country(string _code, string _priority, List<Server> _servers, bool _isP2pAllowed) {
            code = _code.ToUpperInvariant();
            // An unparsable priority string falls back to Int32.MaxValue.
            if (!Int32.TryParse(_priority, out priority)) {
                priority = Int32.MaxValue;
            }
            type = CountryTypes.AVAILABLE;
            servers = _servers;
            // Sorting happens before Server.AUTO is put at index 0, so AUTO heads the list. The
            // caller's list is changed in place.
            servers.Sort(Server.compareByPriority);
            servers.Insert(0, Server.AUTO);
            isP2pAllowed = _isP2pAllowed;
        }

        /// <summary>
        /// AUTO and unavailable entries have no server list.
        /// </summary>
        private Country() { //AUTO
            code = AUTO_CODE;
            type = CountryTypes.AUTO;
            isP2pAllowed = true;
        }

        public Country(string _code) { //UNAVAILABLE
            code = _code.ToUpperInvariant();
            type = CountryTypes.UNAVAILABLE;
            isP2pAllowed = true;
        }

        public static bool isAuto(Country _country) {
            // Reference comparison against the single AUTO instance.
            return AUTO == _country;
        }

        public static int compareByPriority(Country c1, Country c2) {
            if(c1 == c2) {
                return 0;
            }
            // Order is AUTO first, then available entries, then unavailable ones. Within a group
            // entries are ordered by priority difference. Example: priorities 5 and 2 give 3, so
            // the entry with 2 sorts first.
            if (c1.type == CountryTypes.AUTO || c2.type == CountryTypes.UNAVAILABLE && c1.type != CountryTypes.UNAVAILABLE) {
                return -1;
            }
            if (c1.type == CountryTypes.UNAVAILABLE && c2.type != CountryTypes.UNAVAILABLE || c2.type == CountryTypes.AUTO) {
                return 1;
            }
            return c1.priority - c2.priority;
        }

        public static int compareByName(Country c1, Country c2) {
            if (c1 == c2) {
                return 0;
            }
            if (c1.type == CountryTypes.AUTO || c2.type == CountryTypes.UNAVAILABLE && c1.type != CountryTypes.UNAVAILABLE) {
                return -1;
            }
            if (c1.type == CountryTypes.UNAVAILABLE && c2.type != CountryTypes.UNAVAILABLE || c2.type == CountryTypes.AUTO) {
                return 1;
            }
            // Same grouping as compareByPriority, but within a group entries are compared by their
            // display names.
            return String.Compare(c1.getName, c2.getName);
        }

        public static readonly Country AUTO = new Country();
    }
}
