/*
 * Preference enums; unset fields default to their first members, TCP and DISABLED, both value 0.
 */
using Eldenix.Connection.Models;

namespace Eldenix.Preferences
{
    public enum Protocols
    {
        TCP,
        UDP
    }
    public enum ProxyState
    {
        DISABLED,
        SYSTEM,
        MANUAL
    }
}
