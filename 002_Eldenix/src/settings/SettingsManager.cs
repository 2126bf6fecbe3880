/*
 * Handles account password changes and the port-forwarding list as request and response pairs.
 * Request methods forward to App.getApi, and the On methods receive the outcomes, update local
 * state and raise events for listeners. A null portForwardings list doubles as the updating flag:
 * it is cleared whenever a port-forwarding request is sent and filled only when OnPortForwardings
 * delivers a list. The new password stays pending until the outcome arrives and is persisted to
 * Settings only on success.
 */
using Eldenix.settings.models;
using System.Collections.Generic;

namespace Eldenix.settings
{
    public class SettingsManager : ISettingsManager
    {
        /// <summary>
        /// Numeric result codes. OnPasswordChangeFailed passes whatever id it receives to
        /// PasswordChangeFailed unchanged.
        /// </summary>
        public const int NO_ERROR = 0;
        public const int ERROR_FIELDS_ARE_EMPTY = 1;
        public const int ERROR_PASSWORDS_MISSMATCH = 2;
        public const int ERROR_OLD_PASSWORD_INCORRECT = 3;

        public event VoidHandler PasswordChanged;
        public event PasswordChangeFailedHandler PasswordChangeFailed;

        public event VoidHandler PortForwardings;
        public event VoidHandler PortForwardingAdded;
        public event VoidHandler PortForwardingAddFailed;
        public event VoidHandler PortForwardingEdit;
        public event VoidHandler PortForwardingEditFailed;
        public event VoidHandler PortForwardingRemoved;
        public event VoidHandler PortForwardingRemoveFailed;

        private string newPassword;

        public bool IsForwardingsUpdating { get { return portForwardings == null; } }
        private List<PortForwarding> portForwardings;
        /// <summary>
        /// Returns a new list with the same PortForwarding references, so callers can reorder or
        /// clear it without touching the cache. Returns null while an update is pending.
        /// </summary>
        public List<PortForwarding> getPortForwardings
        {
            get
            {
                return portForwardings != null
                    ? new List<PortForwarding>(portForwardings)
                    : null;
            }
        }

        public void changePassword(string _newPassword)
        {
            // Kept until OnPasswordChanged or OnPasswordChangeFailed, since neither response
            // carries the password.
            newPassword = _newPassword;
            App.getApi.rChangePassword(_newPassword);
        }

        public void updatePortForwardings()
        {
            // The list is cleared and PortForwardings raised before the request goes out, so
            // listeners see IsForwardingsUpdating as true. The add, edit and remove methods follow
            // the same order.
            portForwardings = null;
            if (PortForwardings != null) PortForwardings();
            App.getApi.rPortForwardings();
        }

        public void addPortForwarding(string _outPort)
        {
            portForwardings = null;
            if (PortForwardings != null) PortForwardings();
            App.getApi.rAddForwardingPort(_outPort);
        }

        public void editPortForwarding(string _inPort, string _outPort)
        {
            portForwardings = null;
            if (PortForwardings != null) PortForwardings();
            App.getApi.rEditForwardingPort(_inPort, _outPort);
        }

        public void removePortForwarding(string _inPort)
        {
            portForwardings = null;
            if (PortForwardings != null) PortForwardings();
            App.getApi.rRemoveForwardingPort(_inPort); 
        }

        public void OnPasswordChanged()
        {
            // Relies on changePassword having stored the pending value, and the password reaches
            // disk only here, after the change succeeded.
            Settings.password = newPassword;
            Settings.save();
            newPassword = null;
            if (PasswordChanged != null) PasswordChanged();
        }

        public void OnPasswordChangeFailed(int _errorId)
        {
            if (PasswordChangeFailed != null) PasswordChangeFailed(_errorId);
            newPassword = null;
        }

        public void OnPortForwardings(List<PortForwarding> _portForwardings)
        {
            portForwardings = _portForwardings;
            if (PortForwardings != null) PortForwardings();
        }

        public void OnPortForwardingAdded()
        {
            if (PortForwardingAdded != null) PortForwardingAdded();
            // Success and failure are both followed by a fresh list request, so the cache stays
            // null until OnPortForwardings arrives with the refreshed list.
            App.getApi.rPortForwardings();
        }

        public void OnPortForwardingAddFailed()
        {
            if (PortForwardingAddFailed != null) PortForwardingAddFailed();
            App.getApi.rPortForwardings();
        }

        public void OnPortForwardingEdit()
        {
            if (PortForwardingEdit != null) PortForwardingEdit();
            App.getApi.rPortForwardings();
        }

        public void OnPortForwardingEditFailed()
        {
            if (PortForwardingEditFailed != null) PortForwardingEditFailed();
            App.getApi.rPortForwardings();
        }

        public void OnPortForwardingRemoved()
        {
            if (PortForwardingRemoved != null) PortForwardingRemoved();
            App.getApi.rPortForwardings();
        }

        public void OnPortForwardingRemoveFailed()
        {
            if (PortForwardingRemoveFailed != null) PortForwardingRemoveFailed();
            App.getApi.rPortForwardings();
        }
    }
}
