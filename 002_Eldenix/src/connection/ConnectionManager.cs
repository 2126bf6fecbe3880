/*
 * Coordinates the VPN session: it keeps the country and server list, the subscription time, the
 * current IP, dynamic IPs and forwarded ports, and turns user actions into OpenVPN connects and
 * disconnects. Requests go out through App.getApi as r* calls, and matching on* methods here store
 * the replies and raise the change events. The OpenVpnProtocol reports back through the
 * IProtocolEvents methods. Every state change passes through setConnectionState, which drops
 * per-session data on DISCONNECTED and runs any pending reconnect. A one-second timer counts the
 * subscription down and forces a disconnect when it reaches zero.
 */
using Eldenix.auth;
using Eldenix.connection.models;
using Eldenix.connection.openvpn;
using Eldenix.main;
using Eldenix.settings;
using Eldenix.utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Threading;

namespace Eldenix.connection {
    public class ConnectionManager : IConnectionManager, IProtocolEvents {
        private OpenVpnProtocol openVpnProtocol;
        /// <summary>
        /// Set true on each move into CONNECTED and cleared once onIp has shown the connected
        /// notification, so that popup appears once per session.
        /// </summary>
        private bool showConnectedNotify;

        /// <summary>
        /// Set only for anti-DPI connections, and cleared on DISCONNECTED.
        /// </summary>
        private PresharedConfig presharedConfig;

        private DispatcherTimer secondTimer;

        private ConnectionState connectionState;
        private ConnectivityAbility connectionAbility;
        private List<Country> countries;
        private int availableCountries;
        private Country selectedCountry;
        private Country connectingCountry;
        private Server connectingServer;
        private string connectionUsername;
        private string connectionPassword;
        /// <summary>
        /// When true, the next move to DISCONNECTED calls connect() again. This is how reconnect(),
        /// and connect() on a live session, restart the tunnel.
        /// </summary>
        private bool isReconnection;
        private IpDetails ipDetails;
        private List<DynamicIp> dynamicIps;
        /// <summary>
        /// Address from the last setDynamicIp call, copied into ipDetails when the API confirms the
        /// change.
        /// </summary>
        private string settingDynamicIp;
        /// <summary>
        /// null means a request is in flight. An empty list means there are no ports, or the last
        /// request failed.
        /// </summary>
        private List<ForwardedPort> forwardedPorts;
        /// <summary>
        /// Records across a suspend whether a session was active, so that resume reconnects only in
        /// that case.
        /// </summary>
        private bool reconnectAfterSleep;

        /// <summary>
        /// -1 means the limits are unknown, either not loaded yet or being requested again. The
        /// timer counts this value down once it is positive.
        /// </summary>
        private int availableSeconds = -1;
        /// <summary>
        /// Holds the seconds value from before a limits request, so onLimits can tell whether time
        /// has just come back after being zero or unknown.
        /// </summary>
        private int oldAvailableSeconds = -1;
        private int availableHours = -1;
        
        public ConnectionState getConnectionState {
            get { return connectionState; }
        }

        public ConnectivityAbility getConnectionAbility {
            get { return connectionAbility; }
        }

        public List<Country> getCountries {
            get { return countries; }
        }

        public Country getSelectedCountry {
            get { return selectedCountry; }
        }

        public Country getConnectingCountry {
            get { return connectingCountry; }
        }

        public Server getConnectingServer {
            get { return connectingServer; }
        }

        public string getUsername {
            get { return connectionUsername; }
        }

        public string getPassword {
            get { return connectionPassword; }
        }

        public int getAvailableSeconds {
            get { return availableSeconds; }
        }

        public int getAvailableHours {
            get { return availableHours; }
        }

        public List<DynamicIp> getAvailableIps {
            get { return dynamicIps; }
        }

        public IpDetails getIpDetails {
            get { return ipDetails; }
        }

        public List<ForwardedPort> getForwardings {
            get { return forwardedPorts; }
        }

        public PresharedConfig getPresharedConfig {
            get { return presharedConfig; }
        }

        public event VoidHandler ConnectionStateChanged;
        public event IntHandler ConnectionProgressChanged;
        public event VoidHandler ConnectionAbilityChanged;
        public event VoidHandler CountriesUpdated;
        public event SelectCountryChangedHandler SelectCountryChanged;
        public event VoidHandler LimitsUpdated;
        public event VoidHandler SecondTimerTick;
        public event VoidHandler SubscriptionHasExpired;
        public event VoidHandler IpUpdated;
        public event VoidHandler ForwardedPortsUpdated;

        public ConnectionManager() {
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            AuthManager.Authorized += AuthManager_Authorized;
            AuthManager.Unauthorized += AuthManager_onUnauthorized;
                        
            // Created stopped, and started only by onLimits when time remains. Ticks run on the
            // dispatcher of the thread that builds the manager.
            secondTimer = new DispatcherTimer();
            secondTimer.Interval = TimeSpan.FromSeconds(1);
            secondTimer.Tick += secondTimer_Tick;

            openVpnProtocol = new OpenVpnProtocol(this);

            forwardedPorts = new List<ForwardedPort>();
            connectionState = ConnectionState.DISCONNECTED;
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e) {
            // On suspend, note whether any state other than DISCONNECTED was active, then tear the
            // tunnel down. On resume, reconnect once and clear the flag.
            if (e.Mode == PowerModes.Suspend) {
                reconnectAfterSleep = connectionState != ConnectionState.DISCONNECTED;
                disconnect();

            } else if (e.Mode == PowerModes.Resume) {
                if (reconnectAfterSleep) {
                    reconnectAfterSleep = false;
                    connect();
                }
            }
        }

        private void AuthManager_Authorized() {
            // Ability is computed first here, and again by onConnections and onLimits as their
            // data arrives.
            updateConnectionAbility();
            updateConnections();
            updateLimits();
            updateIp();
        }

        private void AuthManager_onUnauthorized() {
            disconnect();
        }

        public void onConnectionStateChanged(ConnectionState _state) {
            setConnectionState(_state);
        }

        public void onConnectingProgressChanged(int _connectingProgressPercents) {
            if(ConnectionProgressChanged != null) {
                ConnectionProgressChanged(_connectingProgressPercents);
            }
        }

        /// <summary>
        /// Called when the tunnel ends. Only a drop from CONNECTED shows the error notice and, if
        /// enabled in settings, disables the chosen adapter. In any other state it just moves to
        /// DISCONNECTED.
        /// </summary>
        public void onConnectionShutdowned() {
            if (connectionState == ConnectionState.CONNECTED) {
                if (Settings.shutdownInterface) {
                    shutdownNetworkInterface(Settings.shutdownInterfaceId);
                }
                App.getTaskbar.showNotify(NotifyType.ERROR, Lang.current.vpn_disconnected, MainWindow.openSingleInstanceSimple, false);
            }
            setConnectionState(ConnectionState.DISCONNECTED);            
        }

        public static void shutdownNetworkInterface(string _interfaceGuid) {
            try {
                // Lists only adapters that have a connection name and disables each one whose GUID
                // string exactly equals the argument. Any WMI failure is swallowed, so the call
                // never throws and reports no outcome.
                var _interfaceQuery = new SelectQuery("SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionId != NULL");
                var _interfaceSearcher = new ManagementObjectSearcher(_interfaceQuery);
                foreach (ManagementObject mo in _interfaceSearcher.Get()) {
                    if ((string)mo["GUID"] == _interfaceGuid) {
                        mo.InvokeMethod("Disable", null);
                    }
                }
            } catch (Exception) {
                //DO NOTHING
            }
        }

        /// <summary>
        /// Any state other than DISCONNECTED, including CONNECTING and DISCONNECTING, leads to
        /// disconnect.
        /// </summary>
        public void connectOrDisconnect() {
            if (connectionState == ConnectionState.DISCONNECTED) {
                connect();
            } else {
                disconnect();
            }
        }

        /// <summary>
        /// Starts only the teardown. The new connect() runs inside setConnectionState once
        /// DISCONNECTED is reported.
        /// </summary>
        public void reconnect() {
            isReconnection = true;
            disconnect();
        }

        public void connect() {
            // Does nothing unless limits and countries are loaded, time remains and at least one
            // country is available.
            if (connectionAbility != ConnectivityAbility.AVAILABLE) {
                return;
            }
            // On a live session, connect turns into a reconnect, so a new country or server choice
            // takes effect after the teardown.
            if (connectionState != ConnectionState.DISCONNECTED) {
                isReconnection = true;
                disconnect();
                return;
            }

            connectingCountry = selectedCountry;
            // AUTO resolves to the country with the lowest positive priority, and an AUTO server
            // to that country's best server. If either resolves to null, nothing happens and the
            // state stays DISCONNECTED.
            if (selectedCountry == Country.AUTO) {
                connectingCountry = getBestCountry();
            }

            if (connectingCountry != null) {
                connectingServer = connectingCountry.getSelectedServer;
                if (connectingServer == Server.AUTO) {
                    connectingServer = connectingCountry.getBestServer;
                }

                if (connectingServer != null) {
                    setConnectionState(ConnectionState.CONNECTING);

                    // With anti-DPI, the connect finishes in onPresharedConfig once the preshared
                    // config for this server id arrives.
                    if (Settings.useAntiDPI || connectingServer.useAntiDPI) {
                        App.getApi.rPresharedConfig(connectingServer.id);
                    } else {
                        openVpnProtocol.connect(connectingServer);
                    }
                }
            }      
        }

        public void disconnect() {
            // If the state is already DISCONNECTING, setting it again raises no event, but the
            // protocol is still asked to stop.
            setConnectionState(ConnectionState.DISCONNECTING);

            openVpnProtocol.disconnect();
        }

        private void updateConnectionAbility() {
            // Checks run in this order. For example, availableSeconds 0 while countries is still
            // null gives NOT_INITIALIZED rather than SUBSCRIPTION_HAS_EXPIRED. The event is raised
            // on every call, even when the value is unchanged.
            if (availableSeconds == -1 || countries == null) {
                connectionAbility = ConnectivityAbility.NOT_INITIALIZED;
            } else if (availableSeconds == 0) {
                connectionAbility = ConnectivityAbility.SUBSCRIPTION_HAS_EXPIRED;
            } else if (availableCountries == 0) {
                connectionAbility = ConnectivityAbility.NO_AVAILABLE_COUNTRIES;
            } else {
                connectionAbility = ConnectivityAbility.AVAILABLE;
            }

            if(ConnectionAbilityChanged != null) {
                ConnectionAbilityChanged();
            }
        }

        private void setConnectionState(ConnectionState _state) {
            // Repeating the current state is ignored, so events fire only on real transitions.
            if(connectionState == _state) {
                return;
            }
            connectionState = _state;

            switch (connectionState) {
                case ConnectionState.DISCONNECTED:
                    if (ConnectionProgressChanged != null) {
                        ConnectionProgressChanged(0);
                    }

                    // Per-session data is dropped on every disconnect, and the IP is queried again
                    // so the real address is shown.
                    presharedConfig = null;                    
                    connectingCountry = null;
                    connectingServer = null;

                    updateIp();
                    
                    // A pending reconnect runs here, ahead of the rest of this method. If
                    // connect() proceeds, the state is already CONNECTING when
                    // ConnectionStateChanged is raised below.
                    if (isReconnection) {
                        isReconnection = false;
                        connect();
                    }
                    forwardedPorts = new List<ForwardedPort>();
                    if (ForwardedPortsUpdated != null) {
                        ForwardedPortsUpdated();
                    }
                    break;
                case ConnectionState.CONNECTING:
                    // Progress starts at 10 percent. Later values arrive through
                    // onConnectingProgressChanged.
                    if (ConnectionProgressChanged != null) {
                        ConnectionProgressChanged(10);
                    }
                    break;
                case ConnectionState.CONNECTED:
                    // Progress resets to 0 once connected, and the IP query that follows lets onIp
                    // show the connected notification.
                    if (ConnectionProgressChanged != null) {
                        ConnectionProgressChanged(0);
                    }
                    updateIp();
                    break;
            }

            // Uses _state, the value this call received, even if a nested connect() has already
            // moved connectionState on.
            showConnectedNotify = _state == ConnectionState.CONNECTED;

            if(ConnectionStateChanged != null) {
                ConnectionStateChanged();
            }
        }

        public void updateConnections() {
            // Clearing countries makes the next updateConnectionAbility give NOT_INITIALIZED until
            // onConnections refills the list. A certificate is asked for only when the protocol
            // has none or an outdated one.
            countries = null;
            availableCountries = 0;
            selectedCountry = Country.AUTO;

            connectionUsername = null;
            connectionPassword = null;

            App.getApi.rConnections(!openVpnProtocol.isCertificateExistsAndNotOutdated());
            
            if (CountriesUpdated != null) {
                CountriesUpdated();
            }
        }

        public void sortByPriority() {
            if (countries != null) {
                // Saves the chosen order so onConnections applies it to later lists. Both
                // comparators keep AUTO at the top.
                Settings.sortCountriesByName = false;

                countries.Sort(Country.compareByPriority);

                if (CountriesUpdated != null) {
                    CountriesUpdated();
                }
            }
        }

        public void sortByName() {
            if(countries != null) {
                Settings.sortCountriesByName = true;

                countries.Sort(Country.compareByName);

                if (CountriesUpdated != null) {
                    CountriesUpdated();
                }
            }
        }

        public void onConnections(byte[] _certificate, List<Country> _countries, string _connectionUsername, string _connectionPassword) {
            // AUTO is added at index 0 of the received list, which is changed in place. Both
            // comparators keep it first.
            countries = _countries;
            countries.Insert(0, Country.AUTO);

            if (Settings.sortCountriesByName) {
                countries.Sort(Country.compareByName);
            } else {
                countries.Sort(Country.compareByPriority);
            }

            // Only AVAILABLE entries are counted and can restore the saved choice; a matching
            // saved server name is also reselected. If no code matches, selectedCountry stays AUTO
            // from updateConnections, and AUTO's code is saved back.
            foreach (Country country in countries) {
                if (country.type == CountryTypes.AVAILABLE) {
                    availableCountries++;
                    if (country.code == Settings.selectedCountry) {
                        selectedCountry = country;
                        foreach (Server server in country.servers) {
                            if (server.name == Settings.selectedServer) {
                                country.setSelectedServer = server;
                            }
                        }
                    }
                }
            }

            if (CountriesUpdated != null) {
                CountriesUpdated();
            }

            Settings.selectedCountry = selectedCountry.code;
            if(SelectCountryChanged != null) {
                // Passes false here, whereas setCountry passes true.
                SelectCountryChanged(false);
            }

            connectionUsername = _connectionUsername;
            connectionPassword = _connectionPassword;

            // The protocol receives a certificate only when the response carried one.
            if (_certificate != null) {
                openVpnProtocol.onCertificate(_certificate);
            }

            updateConnectionAbility();
        }

        public void onPresharedConfig(PresharedConfig _presharedConfig) {
            presharedConfig = _presharedConfig;
            // The key is written to Paths.PRESHARED_KEY before the protocol is started with this
            // config.
            System.IO.File.WriteAllText(Paths.PRESHARED_KEY, _presharedConfig.key);

            openVpnProtocol.connect(presharedConfig);
        }

        public Country getBestCountry() {
            if(countries == null) {
                return null;
            }
            Country bestCountry = null;
            // The lowest priority above zero wins, and on a tie the earlier entry is kept. AUTO
            // and entries whose priority failed to parse hold Int32.MaxValue, so they are never
            // picked. Example: priorities MaxValue, 3, 1, 0 give the entry with 1.
            int maxPriority = Int32.MaxValue;
            foreach (Country country in countries) {
                if(country.priority > 0 && country.priority < maxPriority) {
                    maxPriority = country.priority;
                    bestCountry = country;
                }
            }
            return bestCountry;
        }

        public void setCountry(Country _country) {
            // Unavailable entries are ignored. Otherwise the choice is saved and connect() starts
            // or restarts a session.
            if (_country.type == CountryTypes.UNAVAILABLE) {
                return;
            }

            selectedCountry = _country;

            Settings.selectedCountry = selectedCountry.code;
            if(SelectCountryChanged != null) {
                SelectCountryChanged(true);
            }

            connect();
        } 

        public void setServer(Country _country, Server _server) {
            // The server choice is stored and saved even when setCountry then ignores an
            // unavailable country.
            _country.setSelectedServer = _server;
            Settings.selectedServer = _server.name;
            setCountry(_country);
        }

        public void updateLimits() {
            // Marks the limits unknown and stops the countdown while the request runs. addHour
            // follows the same steps.
            oldAvailableSeconds = availableSeconds;
            availableSeconds = -1;
            availableHours = -1;

            secondTimer.Stop();
            App.getApi.rLimits();
        }

        public void onLimits(int _availableSeconds, int _availableHours) {
            availableSeconds = _availableSeconds;
            availableHours = _availableHours;
            // Example: the old value is 0 after expiry, and a reply of 3600 restarts the timer and
            // reloads the countries. An old value of -1 also passes this check. Zero or negative
            // time leaves the timer stopped.
            if(availableSeconds > 0) {
                startTimer();
                if(oldAvailableSeconds <= 0 && countries != null) {
                    updateConnections();
                }
            }
            oldAvailableSeconds = -1;

            updateConnectionAbility();

            if(LimitsUpdated != null) {
                LimitsUpdated();
            }
        }

        private void startTimer() {
            secondTimer.Start();
            // Raised at once so listeners show the new time without waiting a second.
            if(SecondTimerTick != null) {
                SecondTimerTick();
            }
        }

        void secondTimer_Tick(object sender, EventArgs e) {
            // Example: a tick at 1 makes it 0. That stops the timer and disconnects. With
            // countries loaded, it then sets SUBSCRIPTION_HAS_EXPIRED, and only after that clears
            // and re-requests the connections.
            availableSeconds--;

            if(availableSeconds == 0) {
                secondTimer.Stop();

                disconnect();
                updateConnectionAbility();
                updateConnections();

                if (SubscriptionHasExpired != null) {
                    SubscriptionHasExpired();
                }
            }

            if(SecondTimerTick != null) {
                SecondTimerTick();
            }
        }
        
        public void addHour() {
            oldAvailableSeconds = availableSeconds;
            availableSeconds = -1;
            availableHours = -1;

            secondTimer.Stop();
            App.getApi.rAddHour();
        }

        public void updateIp() {
            // Clears the old values and notifies listeners before the request, so they show empty
            // values until the replies arrive.
            ipDetails = null;
            dynamicIps = null;
            settingDynamicIp = null;
            Invoker.Invoke(IpUpdated);
            App.getApi.rIp();
		}

        public void onIp(IpDetails _ipDetails) {
			ipDetails = _ipDetails;
			// The branch is taken if either the IP reply reports the VPN or the local state is
			// CONNECTED. In this branch IpUpdated is raised by onDynamicIps or onDynamicIpsFailed
			// rather than here.
			if (ipDetails.isVpnEnabled || connectionState == ConnectionState.CONNECTED) {
				if (showConnectedNotify) {
					App.getTaskbar.showNotify(NotifyType.INFO, string.Format("{0}\nIP: {1}\n{2} {3}\n{4} {5}",
						Lang.current.vpn_connected, ipDetails.ip,
						Lang.current.country, ipDetails.countryName,
						Lang.current.city, ipDetails.city),
					MainWindow.openSingleInstanceSimple, false);
					showConnectedNotify = false;
				}
	            App.getApi.rDynamicIps();
				if (Settings.disableDnsFilter) {
					App.getApi.rDisableDnsFilter();
				}
				updateForwardedPorts();
			} else {
                if (IpUpdated != null) {
                    IpUpdated();
                }
            }
        }

        private void updateForwardedPorts() {
            // null marks the ports as loading, which is distinct from the empty list used on
            // disconnect or failure.
            forwardedPorts = null;
            if (ForwardedPortsUpdated != null) {
                ForwardedPortsUpdated();
            }
            App.getApi.rForwardedPorts();
        }

        public void onIpFailed() {
            if (IpUpdated != null) {
                IpUpdated();
            }
        }

        public void setDynamicIp(string _dynamicIp) {
            // Remembered so onSetDynamicIp can update ipDetails without a new IP query.
            settingDynamicIp = _dynamicIp;
            App.getApi.rSetDynamicIp(_dynamicIp);
        }

        public void onDynamicIps(List<DynamicIp> _dynamicIps) {
            dynamicIps = _dynamicIps;
            if (IpUpdated != null) {
                IpUpdated();
            }
        }

        public void onDynamicIpsFailed() {
            if (IpUpdated != null) {
                IpUpdated();
            }
        }

        public void onSetDynamicIp() {
            // ipDetails may be null if updateIp cleared it while this request was running.
            if (ipDetails != null) {
                ipDetails.ip = settingDynamicIp;
            }
            if (IpUpdated != null) {
                IpUpdated();
            }
        }

        public void onSetDynamicIpFailed() {
            if (IpUpdated != null) {
                IpUpdated();
            }
        }

        public void onForwardedPorts(List<ForwardedPort> _forwardedPorts) {
            forwardedPorts = _forwardedPorts;
            if (ForwardedPortsUpdated != null) {
                ForwardedPortsUpdated();
            }
        }

        public void onForwardedPortsFailed() {
            // A failure shows as no forwarded ports instead of leaving the loading marker in
            // place.
            forwardedPorts = new List<ForwardedPort>();
            if (ForwardedPortsUpdated != null) {
                ForwardedPortsUpdated();
            }
        }
    }
}
