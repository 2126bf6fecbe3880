/*
 * Connection callback signatures and state enums, covering tunnel progress, overall connection
 * state, connectivity availability and country types.
 */
using Eldenix.Connection.Models;
using Eldenix.Logs;
using Eldenix.main;
using Eldenix.Properties;
using Eldenix.RPC;
using Eldenix.RPC.Controllers;
using Eldenix.Techsupport;
using Eldenix.Utils;

namespace Eldenix.Connection
{
    public delegate void SelectCountryChangedHandler(bool _isManual);

    /// <summary>
    /// AVAILABLE is 0, so a field of this type that is never set reads as available.
    /// </summary>
    public enum ConnectivityAbility
    {
        AVAILABLE,
        NO_DATA,
        NO_TIME,
        NO_COUNTRIES
    }

    public delegate void OpenvpnStateChangedHandler(OpenvpnStates _openvpnState);

    public enum OpenvpnStates
    {
        CONNECTING,
        WAIT,
        AUTH,
        GET_CONFIG,
        ASSIGN_IP,
        ADD_ROUTES,
        CONNECTED,
        RECONNECTING,
        EXITING
    }
    
    /// <summary>
    /// DISCONNECTED is 0, which is the value of any unset field of this type.
    /// </summary>
    public enum ConnectionState
    {
        DISCONNECTED,
        DISCONNECTING,
        CONNECTING,
        CONNECTED
    }
}

namespace Eldenix.Connection.Models
{
    public enum CountryTypes
    {
        AVAILABLE,
        AUTO,
        UNAVAILABLE
    }
}
