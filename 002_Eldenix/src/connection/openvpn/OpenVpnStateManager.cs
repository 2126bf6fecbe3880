/*
 * Declares the states an OpenVPN connection passes through, named as in the OpenVPN management
 * interface, and the callback that reports each change.
 */
namespace Eldenix.connection.openvpn
{
    public delegate void OpenVpnConnectionStateChangedHandler(OpenVpnConnectionStates _openVpnConnectionState);

    public enum OpenVpnConnectionStates
    {
        CONNECTING, WAIT, AUTH, GET_CONFIG, ASSIGN_IP, ADD_ROUTES, CONNECTED, RECONNECTING, EXITING
    }
}
