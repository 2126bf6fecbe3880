/*
 * Lists the callbacks for settings results, the transport protocol choice and the proxy mode. A
 * failed password change carries an error id. The port forwarding list arrives on its own, and
 * adding, editing and removing a forwarding each have a success and a plain failure callback.
 */
using Eldenix.api;
using Eldenix.settings.models;
using System.Collections.Generic;

namespace Eldenix.settings
{
    public interface ISettingsManager
    {
        void OnPasswordChanged();

        void OnPasswordChangeFailed(int _errorId);

        void OnPortForwardings(List<PortForwarding> _portForwardings);

        void OnPortForwardingAdded();

        void OnPortForwardingAddFailed();

        void OnPortForwardingEdit();

        void OnPortForwardingEditFailed();

        void OnPortForwardingRemoved();

        void OnPortForwardingRemoveFailed();
    }

    /// <summary>
    /// Has the same shape as ErrorHandler but is a separate delegate type, so the two cannot be
    /// assigned to each other without a conversion.
    /// </summary>
    public delegate void PasswordChangeFailedHandler(int _errorId);

    public enum Protocols
    {
        TCP, UDP
    }

    public enum ProxyState
    {
        DISABLED, SYSTEM, MANUAL
    }
}
