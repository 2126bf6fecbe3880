/*
 * Caches the list of forwarded ports. Add, remove and set requests go through Rpc and raise
 * BeginRefresh. Each success reply calls refresh, which clears the list and requests it again. The
 * list reply stores the ports and raises EndRefresh. Some error codes also trigger a reload, so
 * the cache follows the server after failures too.
 */
using System.Collections.Generic;
using Eldenix.RPC.Models;

namespace Eldenix.RPC.Controllers {
    public class ForwardingPortController {

        private List<ForwardingPort> list;

        public event SimpleEventHandler BeginRefresh;
        public event SimpleEventHandler EndRefresh;

        public List<ForwardingPort> getList {
            get { return list; }
        }

        private static ForwardingPortController instance;
        /// <summary>
        /// Created on first access; its constructor subscribes to the Rpc events once.
        /// </summary>
        public static ForwardingPortController getInstance {
            get {
                if (instance == null) {
                    instance = new ForwardingPortController();
                }
                return instance;
            }
        }

        private ForwardingPortController() {
            Rpc.eForwardingRemovePort += api_ForwardingDeletePort;
            Rpc.eForwardingGetPorts += api_ForwardingGetPorts;
            Rpc.eForwardingNewPort += api_ForwardingNewPort;
            Rpc.eForwardingSetPorts += api_ForwardingSetPort;
            Rpc.eError += api_ForwardingError;
        }

        public void refresh() {
            if (BeginRefresh != null) {
                BeginRefresh();
            }
            // getList returns null between this call and the list reply.
            list = null;
            Rpc.rForwardingGetPorts();
        }

        public void newPort(string _outPort) {
            // Only the outgoing port is sent; the new entry appears after the success reply
            // triggers a reload.
            Rpc.rForwardingNewPort(_outPort);
            if (BeginRefresh != null) {
                BeginRefresh();
            }
        }

        public void remove(ForwardingPort _port) {
            // Entries are identified on the server by their incoming port.
            Rpc.rForwardingRemovePort(_port.inPort);
            if (BeginRefresh != null) {
                BeginRefresh();
            }
        }

        public void edit(ForwardingPort _port) {
        }

        public void setPort(string _inPort, string _outPort) {
            // Both ports are sent, and the list is reloaded once the success reply arrives.
            Rpc.rForwardingSetPort(_inPort, _outPort);
            if (BeginRefresh != null) {
                BeginRefresh();
            }
        }

        #region RPC Callbacks

        private void api_ForwardingDeletePort() {
            this.refresh();
        }

        private void api_ForwardingNewPort() {
            this.refresh();
        }

        private void api_ForwardingSetPort() {
            this.refresh();
        }

        private void api_ForwardingGetPorts(List<ForwardingPort> _ports) {
            list = _ports;
            if (EndRefresh != null) {
                EndRefresh();
            }
        }

        private void api_ForwardingError(int _errorCode) {
            // Of the errors on the shared event, only codes 10, 11, 12 and 26 reload the list;
            // others leave it unchanged.
            if (_errorCode == 10 ||
                _errorCode == 11 ||
                _errorCode == 12 ||
                _errorCode == 26) {
                this.refresh();
            }
        }

        #endregion
    }
}
