/*
 * Keeps the link code and the list of linked accounts in step with the server. Requests go out
 * through Rpc and raise BeginRefresh. A successful link, a successful unlink or a listed error
 * code triggers refresh. The list reply stores the data, refreshes connection limits and raises
 * EndRefresh.
 */
using System.Collections.Generic;
using Eldenix.RPC.Models;

namespace Eldenix.RPC.Controllers {
    public class LinkedAccountController {

        private string code;
        private List<LinkedAccount> list;

        public event SimpleEventHandler BeginRefresh;
        public event SimpleEventHandler EndRefresh;

        public string getCode {
            get { return this.code; }
        }

        public List<LinkedAccount> getList {
            get { return list; }
        }

        private static LinkedAccountController instance;
        /// <summary>
        /// Created on first access; its constructor subscribes to the Rpc events once.
        /// </summary>
        public static LinkedAccountController getInstance {
            get {
                if (instance == null) {
                    instance = new LinkedAccountController();
                }
                return instance;
            }
        }

        private LinkedAccountController() {
            Rpc.eLinkAccount += api_LinkAccount;
            Rpc.eLinkAccountList += api_LinkedAccounts;
            Rpc.eLinkAccountRemove += api_UnlinkAccount;
            Rpc.eError += api_LinkAccountError;
        }

        public void refresh() {
            if (BeginRefresh != null) {
                BeginRefresh();
            }
            // getCode and getList return null from here until the list reply arrives.
            code = null;
            list = null;
            Rpc.rLinkAccountList();
        }

        public void linkTo(string _code) {
            // BeginRefresh is raised after the request; the success reply then calls refresh,
            // which raises it again while the new list is fetched.
            Rpc.rLinkAccount(_code);
            if (BeginRefresh != null) {
                BeginRefresh();
            }
        }

        public void unlink(LinkedAccount _account) {
            Rpc.rLinkAccountRemove(_account.id);
            if (BeginRefresh != null) {
                BeginRefresh();
            }
        }

        #region RPC Callbacks

        private void api_LinkAccount() {
            this.refresh();
        }

        private void api_LinkedAccounts(string _code, List<LinkedAccount> _accounts) {
            code = _code;
            list = _accounts;
            Eldenix.Connection.Connector.refreshLimits();
            if (EndRefresh != null) {
                EndRefresh();
            }
        }

        private void api_UnlinkAccount() {
            Eldenix.Connection.Connector.refreshLimits();
            this.refresh();
        }

        private void api_LinkAccountError(int _errorCode) {
            // eError carries every RPC failure, so only codes 16, 17 and 18 reload the list here;
            // other codes are ignored.
            if (_errorCode == 16 ||
                _errorCode == 18 ||
                _errorCode == 17) {
                this.refresh();
            }
        }

        #endregion
    }
}
