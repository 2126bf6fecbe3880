/*
 * Declares the contract for tunnel protocols, the events they report back, and the callbacks for
 * connection-related API results. A protocol is driven through connect and disconnect and reports
 * state, progress and shutdown through IProtocolEvents. IConnectionManager receives server data,
 * IP details, forwarded ports, dynamic IPs, limits and preshared configs. The enums describe the
 * connection state and whether connecting is possible.
 */
using System.Collections.Generic;
using Eldenix.connection.models;
using Eldenix.api;

namespace Eldenix.connection
{
    /// <summary>
    /// A connection starts either from a server or from a preshared config. Because disconnect
    /// takes no argument, an implementation must keep track of its current connection itself.
    /// </summary>
    public interface BaseProtocol
    {
        void connect(Server _server);

        void connect(PresharedConfig _presharedConfig);

        void disconnect();
    }

    /// <summary>
    /// States are listed in the order of a connection's life and take values from 0 in declared
    /// order.
    /// </summary>
    public enum ConnectionState
    {
        DISCONNECTED,
        DISCONNECTING,
        CONNECTING,
        CONNECTED
    }

    public enum ConnectivityAbility
    {
        AVAILABLE,
        NOT_INITIALIZED,
        SUBSCRIPTION_HAS_EXPIRED,
        NO_AVAILABLE_COUNTRIES
    }

    public interface IConnectionManager
    {
        void onConnections(byte[] _certificate, List<Country> _countries, string _connectionUsername, string _connectionPassword);

        void onIp(IpDetails _ipDetails);

        void onIpFailed();
        
        void onForwardedPorts(List<ForwardedPort> _forwardedPorts);

        void onForwardedPortsFailed();

        void onDynamicIps(List<DynamicIp> _dynamicIps);

        void onDynamicIpsFailed();

        /// <summary>
        /// Reports only success; no data comes back with it.
        /// </summary>
        void onSetDynamicIp();

        void onSetDynamicIpFailed();

        void onLimits(int _availableSeconds, int _availableHours);

        void onPresharedConfig(PresharedConfig _presharedConfig);
    }

    public interface IProtocolEvents
    {
        void onConnectionStateChanged(ConnectionState _state);

        void onConnectingProgressChanged(int _connectingProgressPercents);

        void onConnectionShutdowned();
    }

    /// <summary>
    /// The flag tells whether the country choice was made by hand.
    /// </summary>
    public delegate void SelectCountryChangedHandler(bool _isManual);
}
