/*
 * Runs a VPN tunnel by writing a config file, starting openvpn.exe and tracking its state, and
 * also holds the account data the UI shows: countries and servers, remaining time, current IP and
 * forwardings. The static constructor subscribes to Rpc response events. Each public refresh
 * method clears its cached fields and sends an Rpc request, and the matching Rpc_e handler fills
 * the fields and raises this class's events. Every state change goes through changeState, which
 * resets the connect targets on DISCONNECTED and runs a pending reconnect. A one-second timer
 * counts the remaining seconds down. Connecting stays blocked while ability is NO_DATA, that is,
 * until both limits and countries have arrived.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using System.Windows;

using Eldenix.Connection.Models;
using Eldenix.Logs;
using Eldenix.Preferences;
using Eldenix.RPC;
using Eldenix.RPC.Models;
using Eldenix.Utils;

namespace Eldenix.Connection {
    public static class Connector {
        // ------------------------------------------------------------ PUBLIC

        public static ConnectionState getState { get { return state; } }

        public static ConnectivityAbility getConAbility { get { return ability; } }
        
        public static List<Country> getCountries { get { return countries; } }
        
        public static Country getSelectedCountry { get { return selectedCountry; } }

        public static Country getConnectingCountry { get { return connectingCountry; } }

        public static Server getConnectingServer { get { return connectingServer; } }
        
        public static string getUsername { get { return conUsername; } }
        
        public static string getPassword { get { return conPassword; } }

        /// <summary>
        /// Holds -1 from the time a limits or free-hour request is sent until Rpc_eLimits parses
        /// the reply.
        /// </summary>
        public static int getAvailableSeconds { get { return availableSeconds; } }
        
        public static int getAvailableHours { get { return availableHours; } }

        /// <summary>
        /// Null after refreshIp until the IP list reply arrives, which is requested only while on
        /// the VPN.
        /// </summary>
        public static List<Ip> getAvailableIps { get { return ips; } }

        public static string getCountryCode { get { return countryCode; } }

        public static string getCity { get { return city; } }

        public static string getIp { get { return ip; } }

        public static List<ForwardingIp> getForwardings { get { return forwardingIps; } }
        
        public static event SimpleHandler ConnectionStateChanged;
        public static event SimpleHandler ConnectionAbilityChanged;
        public static event SimpleHandler BeginRefreshCountries;
        public static event SimpleHandler EndRefreshCountries;
        public static event SelectCountryChangedHandler SelectCountryChanged;
        public static event SimpleHandler eLimits;
        /// <summary>
        /// Raised by startTimer and on every timer tick, including the tick that reaches zero.
        /// </summary>
        public static event SimpleHandler eSecondTimer;
        public static event SimpleHandler eTimeOver;
        /// <summary>
        /// Raised by the IP, IP list and set-IP replies, and by errors 27 and 28.
        /// </summary>
        public static event SimpleHandler eIP;
        public static event SimpleHandler BeginRefreshForwardings;
        public static event SimpleHandler EndRefreshForwardings;


        // ------------------------------------------------------------ INITIALIZE

        static Connector() {            
            // API
            Rpc.eConnections += Rpc_eConnections;
            // These handlers must be in place before onAuthorize sends requests, or their replies
            // would find no listener.
            Rpc.eLimits      += Rpc_eLimits;
            Rpc.eFreeHour    += api_eFreeHour;
            Rpc.eIp          += Rpc_eIp;
            Rpc.eError       += Rpc_eError;
            Rpc.eIpList      += Rpc_eIplist;
            Rpc.eIpSet       += Rpc_eSetip;
            Rpc.eForwardings += Rpc_eForwardings;
            Rpc.ePresharedConfig += Rpc_ePresharedConfig;
            
            // TIMERS
            secondTimer = new Timer() { Interval = 1000 };
            // System.Timers.Timer raises Elapsed on a thread-pool thread when no
            // SynchronizingObject is set, so the countdown and the disconnect it triggers run off
            // the UI thread.
            secondTimer.Elapsed += secondTimer_Tick;

            // username hash
            sha = SHA256.Create();
            if(Pref.username != null) {
                // The file name is the lowercase hex SHA-256 of the username, 64 characters plus
                // ".p12". With no stored username, certPath stays null until Rpc_eConnections sets
                // it.
                certPath = Path.Combine(App.WORK_DIR, getUsernameHash(Pref.username) + ".p12");
            }

            // preshared key
            presharedKeyPath = Path.Combine(App.WORK_DIR, "secret.key");
                        
            // old connections
            killOldConnections();

            // open vpn exe fix
            if(string.IsNullOrEmpty(Pref.openvpn) || !File.Exists(Pref.openvpn)) {
                // Falls back to the bundled copy under the install folder. If that is also
                // missing, a message box is shown, but the preference still keeps this path.
                Pref.openvpn = App.INSTALL_DIR + "\\OpenVPN\\openvpn.exe";
                if(!File.Exists(Pref.openvpn)) {
                    MessageBox.Show("Can't find openvpn.exe!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Openvpn state
            ManageInterface.OpenvpnStateChanged += ManageInterface_OpenvpnStateChanged;
        }

        /// <summary>
        /// refreshConnectionAbility runs first and reflects the cached values, which are NO_DATA
        /// right after start since availableSeconds begins at -1. The three requests then fill
        /// limits, countries and IP asynchronously.
        /// </summary>
        public static void onAuthorize() {
            refreshConnectionAbility();
            refreshConnections();
            refreshLimits();
            refreshIp();
        }


        // ------------------------------------------------------------ KILL OLD

        private static void killOldConnections() {            
            // Looks for .pid files left by earlier runs, reads the first line as a process id and
            // kills that process.
            DirectoryInfo dir = new DirectoryInfo(App.TEMP_DIR);
            if(dir.Exists) {
                FileInfo[] files = dir.GetFiles();
                for(int i = files.Length - 1; i >= 0; i--) {
                    FileInfo fi = files[i];
                    if(fi.Extension == ".pid") {
                        try {
                            string pidStr;
                            using(StreamReader reader = fi.OpenText()) {
                                pidStr = reader.ReadLine();
                            }
                            // A bad number, a process that no longer exists or a failed kill lands
                            // in the empty catch. Because Delete comes after Kill, the file is
                            // then left in place.
                            int pid = int.Parse(pidStr);
                            Process p = Process.GetProcessById(pid);
                            p.Kill();
                            fi.Delete();
                        } catch {
                        }
                    }
                }
            }
        }


        // ------------------------------------------------------------ CONNECT

        public static void connectOrDisconnect() {
            // Only DISCONNECTED starts a connection. CONNECTING, CONNECTED and DISCONNECTING all
            // lead to disconnect.
            if(state == ConnectionState.DISCONNECTED) {
                connect();
                return;
            }
            disconnect();
        }

        private static void connect() {
            // Does nothing unless refreshConnectionAbility last set AVAILABLE.
            if(ability == ConnectivityAbility.AVAILABLE) {
                if(state != ConnectionState.DISCONNECTED) {
                    // When a tunnel is already up or starting, the flag makes changeState call
                    // connect again once DISCONNECTED is reached. This is how picking a new
                    // country while connected becomes a reconnect.
                    reconnect = true;
                    disconnect();
                    return;
                }
                connectingCountry = selectedCountry;
                if(selectedCountry == Country.AUTO) {
                    // AUTO resolves to the country with the lowest positive priority.
                    connectingCountry = getBestCountry();
                }
                if(connectingCountry != null) {
                    connectingServer = connectingCountry.getSelectedServer;
                    if(connectingServer == Server.AUTO) {
                        connectingServer = connectingCountry.getBestServer;
                    }
                    // If no country or server can be resolved, nothing happens and the state stays
                    // as it was.
                    if(connectingServer != null) {
                        changeState(ConnectionState.CONNECTING);
                        if(Pref.useAntiDPI || connectingServer.useAntiDPI) {
                            // In anti-DPI mode the launch is deferred: the state is already
                            // CONNECTING, and Rpc_ePresharedConfig starts the process once the
                            // server sends the key and address.
                            Rpc.rPresharedConfig(connectingServer.id);
                        } else {
                            connect(connectingServer.ip, connectingServer.port, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the config in memory, writes it to conf.ovpn in WORK_DIR and starts the process
        /// with that folder as working directory, so relative names in the config resolve there.
        /// </summary>
        private static void connect(string _ip, string _port, bool _useAntiDPI) {
            string confPath = Path.Combine(App.WORK_DIR, "conf.ovpn");
            StringBuilder config = new StringBuilder();
            // With management-hold, the process waits until the ManageInterface created below
            // connects to HOST/PORT and releases it.
            config.AppendLine("management-hold");
            config.AppendLine(string.Format("management {0} {1}", ManageInterface.HOST, ManageInterface.PORT));
            // This path is relative to WORK_DIR. disconnect and openvpn_Exited look for
            // openvpn.pid under App.TEMP_DIR.
            config.AppendLine("writepid temp/openvpn.pid");
            config.AppendLine("dev tun");
            config.AppendLine("cipher AES-256-CBC");
            config.AppendLine("route-delay 2");
            config.AppendLine("route-metric 2");
            config.AppendLine("route-method exe");
            config.AppendLine("redirect-gateway def1");
            config.AppendLine("verb 3");
            
            // protocol
            if(Pref.protocol == ProtocolType.TCP) {
                config.AppendLine("proto tcp-client");
                // The proxy options below are written only for TCP, because the http-proxy
                // directive is added only inside this branch.
                config.AppendLine("connect-retry-max 1");
                // proxy
                if(Pref.proxyState != ProxyType.DISABLED && Pref.proxy.Address != null) {
                    if(!string.IsNullOrEmpty(Pref.proxyUsername) && !string.IsNullOrEmpty(Pref.proxyPassword)) {
                        // Proxy credentials are written in plain text to a file named auth in
                        // WORK_DIR, and the config refers to it by that relative name.
                        File.WriteAllLines(Path.Combine(App.WORK_DIR, "auth"), new string[] { Pref.proxyUsername, Pref.proxyPassword });
                        config.AppendLine(string.Format("http-proxy {0} {1} {2}", Pref.proxy.Address.Host, Pref.proxy.Address.Port, "auth"));
                    } else {
                        config.AppendLine(string.Format("http-proxy {0} {1}", Pref.proxy.Address.Host, Pref.proxy.Address.Port));
                    }
                }
            } else {
                config.AppendLine("proto udp");
            }
            
            // for UDP AntiDPI default port
            if(_port == string.Empty) {
                _port = "443";
            }

            // remote ip and port
            config.AppendLine(string.Format("remote {0} {1}", _ip, _port));

            // auth info
            if(Pref.useAntiDPI || _useAntiDPI) {
                // Static-key mode uses secret.key written by Rpc_ePresharedConfig, together with
                // the ifconfig line from presharedConfig. If Pref.useAntiDPI is set, connect()
                // always goes through the Rpc path first, so presharedConfig is filled by then.
                config.AppendLine("secret secret.key");
                config.AppendLine("ifconfig " + presharedConfig.ifconfig);
                config.AppendLine("dhcp-option DNS 172.16.255.1");
            } else {
                // Only the file name is written, because certPath lies in WORK_DIR, which is the
                // process working directory.
                config.AppendLine("pkcs12 " + Path.GetFileName(certPath));
                config.AppendLine("ns-cert-type server");
                config.AppendLine("tls-client");
                config.AppendLine("tls-timeout 20");
                config.AppendLine("topology subnet");
                config.AppendLine("pull");
                config.AppendLine("persist-tun");
                config.AppendLine("persist-key");
                config.AppendLine("nobind");
                config.AppendLine("keepalive 40 160");
                config.AppendLine("hand-window 120");
            }

            // write config
            File.WriteAllText(confPath, config.ToString());

            // start openvpn
            openvpn = new Process() { EnableRaisingEvents = true };
            openvpn.StartInfo = new ProcessStartInfo() {
                Arguments = string.Format("--config \"{0}\"", confPath),
                CreateNoWindow = true,
                FileName = Pref.openvpn,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = App.WORK_DIR
            };
            openvpn.OutputDataReceived += openvpn_OutputDataReceived;
            openvpn.Exited += openvpn_Exited;
            // The management client and output reading start only after a successful start.
            // BeginOutputReadLine feeds each stdout line to openvpn_OutputDataReceived.
            if(openvpn.Start()) {
                manageInterface = new ManageInterface();
                openvpn.BeginOutputReadLine();
            }
        }

        private static void ManageInterface_OpenvpnStateChanged(OpenvpnStates _openvpnState) {
            Console.WriteLine("CONNETOR.openvpnState : " + _openvpnState);
            // CONNECTED maps to CONNECTED and EXITING is ignored, since openvpn_Exited handles the
            // end. Every other process state shows as CONNECTING, so a tunnel that is
            // renegotiating appears as connecting again.
            if(_openvpnState == OpenvpnStates.CONNECTED) {
                changeState(ConnectionState.CONNECTED);
            } else if(_openvpnState == OpenvpnStates.EXITING) {
            } else {
                changeState(ConnectionState.CONNECTING);
            }
        }

        public static void disconnect() {
            // DISCONNECTING is set first so that openvpn_Exited can tell a requested stop from an
            // unexpected exit.
            changeState(ConnectionState.DISCONNECTING);
            if(manageInterface != null)
                manageInterface.killOpenvpn();
            
            string pidPath = Path.Combine(App.TEMP_DIR, "openvpn.pid");
            try {
                // kill openvpn.exe
                openvpn.OutputDataReceived -= openvpn_OutputDataReceived;
                // On success, DISCONNECTED comes later from openvpn_Exited. If the process field
                // is null or the kill throws, the catch sets DISCONNECTED at once and kills
                // whatever id the pid file holds.
                openvpn.Kill();
            } catch {
                changeState(ConnectionState.DISCONNECTED);
                // kill the process from the pid file
                try {
                    int pid = Convert.ToInt32(File.ReadAllText(pidPath));
                    Process p = Process.GetProcessById(pid);
                    p.Kill();
                } catch {
                    // already killed
                }
            }
        }

        /// <summary>
        /// Destroys the management client and removes the pid file, then always ends in
        /// DISCONNECTED, which clears targets and runs any pending reconnect.
        /// </summary>
        private static void openvpn_Exited(object sender, EventArgs e) {
            if(manageInterface != null) {
                manageInterface.destroy();
            }
            // Only an exit that disconnect did not request disables the configured adapter (if
            // enabled) and shows the error notice.
            if(state != ConnectionState.DISCONNECTING) {                
                if(Pref.shutdownInterface) {
                    shutdownInterface(Pref.shutdownInterfaceName);
                }
                TaskbarIcon.showNotify(NotifyType.ERROR, Lang.current.vpn_disconnected, openMainDelegate, false);
            }

            string pidPath = Path.Combine(App.TEMP_DIR, "openvpn.pid");
            try {
                // delete pid file if user shutdown app
                File.Delete(pidPath);
            } catch {
            }

            changeState(ConnectionState.DISCONNECTED);
        }

        public static void shutdownInterface(string _netConnectionId) {
            // Uses WMI to list adapters that have a connection name, and calls Disable on every
            // one whose NetConnectionId exactly equals the given name.
            SelectQuery query = new SelectQuery("SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionId != NULL");
            ManagementObjectSearcher searchProcedure = new ManagementObjectSearcher(query);
            foreach(ManagementObject item in searchProcedure.Get()) {
                if((string)item["NetConnectionId"] == _netConnectionId) {
                    item.InvokeMethod("Disable", null);
                }
            }
        }

        private static void openvpn_OutputDataReceived(object sender, DataReceivedEventArgs e) {
            // The output stream delivers null at end of stream. Empty lines are skipped as well.
            if(string.IsNullOrEmpty(e.Data)) {
                return;
            }

            // TAP adapter not found
            if(e.Data.Contains("All TAP-Win32 adapters on this system are currently in use") || e.Data.Contains("There are no TAP-Win32 adapters on this system.")) {
                // Sleep blocks the output-reading thread for a second. The handler is attached
                // again each time a matching line appears and detaches itself after one install
                // result.
                System.Threading.Thread.Sleep(1000);
                TaskbarIcon.showNotify(NotifyType.WARNING, "TAP adapter not found. Trying to install new one", null, true);
                Log.e("Connector.openvpn_OutputDataReceived", "TAP adapter not found", null);
                TapController.TapAdapterInstalled += TapManager_eInstall;
                TapController.install();
            }

            // Every non-empty line is logged, including the TAP error lines handled above.
            ConnectionLog.log(e.Data);
        }

        private static void NetworkChange_NetworkAddressChanged(object sender, EventArgs e) {
            
        }

        private static void TapManager_eInstall(bool _ok) {
            TapController.TapAdapterInstalled -= TapManager_eInstall;
            if(_ok) {
                TaskbarIcon.showNotify(NotifyType.INFO, "TAP adapter installed successfully, reconnecting", null, true);
                // connect() starts fresh if the failed process has already exited. Otherwise it
                // sets reconnect and disconnects first.
                connect();
            } else {
                TaskbarIcon.showNotify(NotifyType.ERROR, "Failed to install TAP adapter. Contact to support please", null, true);
                Log.e("Connector.TapManager_eInstall", "Failed to install TAP adapter", null);
            }
        }


        // ------------------------------------------------------------ STATE

        private static void refreshConnectionAbility() {
            // The order of checks matters: missing data wins over the other cases. For example,
            // availableSeconds 0 with countries loaded gives NO_TIME, and availableSeconds 300
            // with zero available countries gives NO_COUNTRIES.
            if(availableSeconds == -1 || countries == null) {
                ability = ConnectivityAbility.NO_DATA;
            } else if(availableSeconds == 0) {
                ability = ConnectivityAbility.NO_TIME;
            } else if(availableCountries == 0) {
                ability = ConnectivityAbility.NO_COUNTRIES;
            } else {
                ability = ConnectivityAbility.AVAILABLE;
            }
            Invoker.Invoke(ConnectionAbilityChanged);
        }

        private static void changeState(ConnectionState _state) {
            // Repeated calls with the same state return early, so ConnectionStateChanged fires
            // only on real transitions.
            if(state == _state) {
                return;
            }
            state = _state;
            switch(state) {
                case ConnectionState.DISCONNECTED:
                    // Leaving the tunnel clears the anti-DPI config and the connect targets, and
                    // refreshes the IP because the exit address changes.
                    presharedConfig = null;
                    connectingCountry = null;
                    connectingServer = null;
                    refreshIp();
                    if(reconnect) {
                        reconnect = false;
                        // Consumes the flag set by connect() before calling it again, so the new
                        // connect sees DISCONNECTED and proceeds normally.
                        connect();
                    }
                    break;

                case ConnectionState.CONNECTED:
                    refreshIp();
                    break;
            }
            // Becomes true only on entering CONNECTED. Rpc_eIp shows the connected notice once and
            // then clears it.
            showConnectedNotify = _state == ConnectionState.CONNECTED;
            Invoker.Invoke(ConnectionStateChanged);
        }


        // ------------------------------------------------------------ COUNTRIES

        public static void refreshConnections() {
            // While the reply is pending, getCountries is null and the selection is AUTO. The
            // certificate is requested only when gotCert finds no fresh file.
            countries = null;
            availableCountries = 0;
            selectedCountry = Country.AUTO;
            conUsername = null;
            conPassword = null;
            Rpc.rConnections(!gotCert());
            Invoker.Invoke(BeginRefreshCountries);
        }

        private static string getUsernameHash(string _username) {
            byte[] data = sha.ComputeHash(Encoding.UTF8.GetBytes(_username));
            // BitConverter gives "AB-CD-…". Removing the dashes and lowercasing yields plain hex
            // such as "abcd…".
            return BitConverter.ToString(data).Replace("-", "").ToLower();
        }

        public static bool gotCert() {
            // File.Exists returns false for a null path, so this also covers a certPath that is
            // not yet set.
            if(!File.Exists(certPath)) {
                return false;
            }
            FileInfo f = new FileInfo(certPath);
            // TimeSpan.Days counts whole days. A file written 6 days 23 hours ago gives 6 and
            // passes, while one written exactly 7 days ago fails.
            bool date = (DateTime.Now - f.LastWriteTime).Days < 7;
            bool size = f.Length > 0;
            return date && size;
        }

        public static void sortByPriority() {
            if(countries != null) {
                Pref.sortCountriesByName = false;
                // Sorts in place, stores the choice for the next load and raises
                // EndRefreshCountries directly on the calling thread.
                countries.Sort(priorityComparer);
                if(EndRefreshCountries != null) {
                    EndRefreshCountries();
                }
            }
        }

        public static void sortByName() {
            if(countries != null) {
                Pref.sortCountriesByName = true;
                countries.Sort(nameComparer);
                if(EndRefreshCountries != null) {
                    EndRefreshCountries();
                }
            }
        }
        
        private static void Rpc_eConnections(byte[] _cert, List<Country> _countries, string _username, string _passwordBase64) {
            countries = _countries;
            // AUTO is added at index 0 before sorting, and both comparers keep it first.
            countries.Insert(0, Country.AUTO);
            if(Pref.sortCountriesByName) {
                countries.Sort(nameComparer);
            } else {
                countries.Sort(priorityComparer);
            }
            // Only AVAILABLE countries are counted, so AUTO is not counted. The saved country is
            // matched by code and its server by name. If the saved code is not found, the
            // selection stays AUTO and the preference is overwritten with AUTO's code below.
            foreach(Country c in countries) {
                if(c.type == CountryTypes.AVAILABLE) {
                    availableCountries++;
                    if(c.code == Pref.selectedCountry) {
                        selectedCountry = c;
                        foreach(Server s in c.servers) {
                            if(s.name == Pref.selectedServer) {
                                c.selectServer(s);
                            }
                        }
                    }
                }
            }
            Pref.selectedCountry = selectedCountry.code;

            if(EndRefreshCountries != null) {
                EndRefreshCountries();
            }

            if(SelectCountryChanged != null) {
                SelectCountryChanged(false);
            }

            // preparing certificate
            conUsername = _username;
            conPassword = Base64.decode(_passwordBase64);
            // The path is recomputed when the account differs from the stored username or none was
            // set. Calling refreshConnections here also clears the list and credentials just
            // loaded, so the refreshConnectionAbility below reports NO_DATA until the second reply
            // arrives.
            if(Pref.username != conUsername || certPath == null) {
                certPath = Path.Combine(App.WORK_DIR, getUsernameHash(conUsername) + ".p12");
                if(!gotCert()) {
                    refreshConnections(); // must be called one more time to get certificate
                }
            }
            if(_cert != null) {
                // Bytes are present only when the request asked for a certificate, and they are
                // stored under the path derived from the current username.
                File.WriteAllBytes(certPath, _cert);
            }
            
            refreshConnectionAbility();
        }

        private static int priorityComparer(Country c1, Country c2) {
            if(c1 == c2) {
                return 0;
            }
            // AUTO goes first and UNAVAILABLE goes last. Since && binds tighter than ||, each test
            // reads "c1 is AUTO, or c2 unavailable while c1 is not".
            if(c1.type == CountryTypes.AUTO || c2.type == CountryTypes.UNAVAILABLE && c1.type != CountryTypes.UNAVAILABLE) {
                return -1;
            }
            if(c1.type == CountryTypes.UNAVAILABLE && c2.type != CountryTypes.UNAVAILABLE || c2.type == CountryTypes.AUTO) {
                return 1;
            }
            // Among countries of the same group, ascending priority wins. For example, priorities
            // 3 and 5 give -2, so the priority-3 country sorts first.
            return c1.priority - c2.priority;
        }

        private static int nameComparer(Country c1, Country c2) {
            if(c1 == c2) {
                return 0;
            }
            if(c1.type == CountryTypes.AUTO || c2.type == CountryTypes.UNAVAILABLE && c1.type != CountryTypes.UNAVAILABLE) {
                return -1;
            }
            if(c1.type == CountryTypes.UNAVAILABLE && c2.type != CountryTypes.UNAVAILABLE || c2.type == CountryTypes.AUTO) {
                return 1;
            }
            // Uses the same grouping as priorityComparer, then orders by the strings
            // Country.decode returns for the two codes.
            return string.Compare(Country.decode(c1.code), Country.decode(c2.code));
        }


        // ------------------------------------------------------------ ANTI-DPI

        private static void Rpc_ePresharedConfig(PresharedConfig _presharedConfig) {
            presharedConfig = _presharedConfig;
            // The key file secret.key in WORK_DIR is the file the config's "secret secret.key"
            // line refers to. It is written before launching, which then uses the remote address
            // and port sent by the server.
            File.WriteAllText(presharedKeyPath, _presharedConfig.key);
            connect(presharedConfig.remote, presharedConfig.port, true);
        }
        

        // ------------------------------------------------------------ SERVERS

        private static Country getBestCountry() {
            // Selects by priority alone: entries with priority 0 or below are skipped, and on a
            // tie the earlier entry in list order wins. Returns null if none qualifies.
            if(countries == null) {
                return null;
            }
            Country result = null;
            int priority = int.MaxValue;
            foreach(Country c in countries) {
                if(c.priority > 0 && c.priority < priority) {
                    priority = c.priority;
                    result = c;
                }
            }
            return result;
        }

        public static void setCountry(Country _country) {
            // Unavailable countries are ignored. Otherwise the choice is saved and connect() runs,
            // which starts a connection or reconnects to the new country.
            if(_country.type == CountryTypes.UNAVAILABLE) {
                return;
            }
            selectedCountry = _country;
            Pref.selectedCountry = selectedCountry.code;
            if(SelectCountryChanged != null) {
                SelectCountryChanged(true);
            }
            connect();
        }

        public static void setServer(Country _country, Server _server) {
            // The server name is stored so that Rpc_eConnections can reselect it after the next
            // list load.
            _country.selectServer(_server);
            Pref.selectedServer = _server.name;
            setCountry(_country);
        }
        

        // ------------------------------------------------------------ LIMITS

        public static void refreshLimits() {
            // The old value lets Rpc_eLimits notice a change from no time to some time. The -1
            // values mark the limits as unknown, and the timer stays stopped until the reply.
            oldAvailableSeconds = availableSeconds;
            availableSeconds = -1;
            availableHours = -1;
            secondTimer.Stop();
            Rpc.rLimits();
        }

        private static void Rpc_eLimits(string _seconds, string _hours) {
            // int.Parse throws if the server sends text that is not an integer.
            availableSeconds = int.Parse(_seconds);
            availableHours = int.Parse(_hours);
            if(availableSeconds > 0) {
                startTimer();
                // Reloads the country list when time becomes positive after being ≤ 0 or unknown,
                // provided a list was already loaded.
                if(oldAvailableSeconds <= 0 && countries != null) {
                    refreshConnections();
                }
            }
            // Reset so that a later reply without a preceding refresh is not compared with stale
            // data.
            oldAvailableSeconds = -1;
            refreshConnectionAbility();
            if(eLimits != null) {
                eLimits();
            }
        }

        private static void startTimer() {            
            secondTimer.Start();
            Invoker.Invoke(eSecondTimer);
        }

        private static void secondTimer_Tick(object sender, EventArgs e) {
            // The tick that brings the value from 1 to 0 stops the timer, disconnects and reloads
            // limits-dependent data. eSecondTimer still fires on that tick.
            availableSeconds--;
            if(availableSeconds == 0) {
                secondTimer.Stop();
                disconnect();
                refreshConnectionAbility();
                refreshConnections();
                Invoker.Invoke(eTimeOver);
            }
            Invoker.Invoke(eSecondTimer);
        }

        public static void addHour() {
            // Uses the same reset as refreshLimits. The reply handler calls refreshLimits, which
            // copies the -1 into oldAvailableSeconds, so Rpc_eLimits then treats the previous
            // amount as ≤ 0.
            oldAvailableSeconds = availableSeconds;
            availableSeconds = -1;
            availableHours = -1;
            secondTimer.Stop();
            Rpc.rFreeHour();
        }

        private static void api_eFreeHour() {
            refreshLimits();
        }


        // ------------------------------------------------------------ IP

        public static void refreshIp() {
            // Also drops any pending settingIp, so a set-IP confirmation arriving after this
            // leaves ip null.
            ips = null;
            countryCode = null;
            city = null;
            ip = null;
            settingIp = null;
            Rpc.rIp();
        }

        private static void Rpc_eIp(string _ip, string _country, string _city, bool _isVpn) {
            countryCode = _country;
            city = _city;
            ip = _ip;
            
            // On the VPN, the one-time connected notice is shown and the address list is
            // requested, and eIP follows from Rpc_eIplist. Off the VPN, listeners are told at
            // once.
            if(_isVpn || state == ConnectionState.CONNECTED) {
                if(showConnectedNotify) {
                    TaskbarIcon.showNotify(NotifyType.INFO,
                        string.Format("{0}\nIP: {1}\n{2} {3}\n{4} {5}",
                            Lang.current.vpn_connected, ip, Lang.current.country, Country.decode(countryCode), Lang.current.city, _city),
                        openMainDelegate, false);
                    showConnectedNotify = false;
                }
                Rpc.rIpList();
                if(Pref.disableDnsFilter) {
                    Rpc.rDisableDnsFilter();
                }
            } else {
                if(eIP != null) {
                    eIP();
                }
            }
        }

        public static void setIp(string _ip) {
            settingIp = _ip;
            // The value is kept aside and applied to ip only when Rpc_eSetip confirms it.
            Rpc.rSetIp(_ip);
        }

        private static void Rpc_eError(int _value) {
            // Other error codes are ignored here. For 27 and 28, settingIp is kept and only
            // listeners are told.
            switch(_value) {
                case 27: // IP already exist
                case 28: // invalid IP
                    if(eIP != null) {
                        eIP();
                    }
                    break;
            }
        }

        private static void Rpc_eIplist(List<Ip> _list) {
            ips = _list;
            if(eIP != null) {
                eIP();
            }
        }

        private static void Rpc_eSetip() {
            // Applies the address that setIp stored, since the confirmation carries no value.
            ip = settingIp;
            if(eIP != null) {
                eIP();
            }
        }


        // ------------------------------------------------------------ FORWARDING

        private static void Rpc_eForwardings(List<ForwardingIp> _forwardingIps) {
            // Replaces the list and raises EndRefreshForwardings.
            forwardingIps = _forwardingIps;
            if(EndRefreshForwardings != null) {
                EndRefreshForwardings();
            }
        }


        // ------------------------------------------------------------ MEMBERS

        // common
        private static Process openvpn;
        /// <summary>
        /// Created for each process start and destroyed in openvpn_Exited. The reference is kept
        /// afterwards.
        /// </summary>
        private static ManageInterface manageInterface;


        /// <summary>
        /// Passed to TaskbarIcon.showNotify with the connected and disconnected notices.
        /// </summary>
        private static SimpleHandler openMainDelegate = App.openMainWindow;

        private static bool showConnectedNotify = false;
        
        // preshared config (anti-dpi)
        private static PresharedConfig presharedConfig;
        private static string presharedKeyPath;

        /// <summary>
        /// Counts availableSeconds down by one each second while time remains.
        /// </summary>
        private static Timer secondTimer;

        // ConnectionState
        private static ConnectionState state;
        private static ConnectivityAbility ability;
        
        // countries
        private static List<Country> countries;
        /// <summary>
        /// Counts AVAILABLE countries from the last list. It is reset only by refreshConnections.
        /// </summary>
        private static int availableCountries;
        private static Country selectedCountry;

        // currently used for connection
        private static Country connectingCountry;
        private static Server connectingServer;

        // prepare connect
        private static string conUsername;
        private static string conPassword;
        /// <summary>
        /// Set when connect() has to stop a running tunnel first. It is consumed in changeState on
        /// DISCONNECTED.
        /// </summary>
        private static bool reconnect;
        private static SHA256 sha;
        /// <summary>
        /// Path of the client .p12 in WORK_DIR, named by the username hash.
        /// </summary>
        private static string certPath;

        // current user
        private static int availableSeconds = -1;
        /// <summary>
        /// -1 means unknown. oldAvailableSeconds holds the value from before a limits request.
        /// </summary>
        private static int oldAvailableSeconds = -1;
        private static int availableHours = -1;

        // IPs
        private static List<Ip> ips;
        private static string countryCode;
        private static string city;
        private static string ip;
        /// <summary>
        /// The address requested by setIp that is waiting for server confirmation.
        /// </summary>
        private static string settingIp;

        // Forwardings
        private static List<ForwardingIp> forwardingIps;
    }
}
