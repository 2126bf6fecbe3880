/*
 * Declares callback signatures named for RPC operations, plus the coupon mode enum. Delegates with
 * no parameters only signal that an operation finished, while the others hand its data to
 * subscribers.
 */
using System.Collections.Generic;
using Eldenix.Connection;
using Eldenix.Connection.Models;
using Eldenix.RPC.Models;
using Eldenix.Techsupport;
using Eldenix.Techsupport.Models;

namespace Eldenix.RPC.Controllers
{
    /// <summary>
    /// Same parameterless signature as SimpleHandler and several Rpc handlers, yet a distinct type.
    /// An instance of one cannot be assigned to another of these types without wrapping it, though
    /// a method group converts to each.
    /// </summary>
    public delegate void SimpleEventHandler();
}

namespace Eldenix.RPC
{
    public delegate void RpcActivateCouponHandler(List<Coupon> _coupons);
    public delegate void RpcAddSubscribeHandler();
    public delegate void RpcAuthDataHandler(string _username, string _passwordBase64, string _paycode);
    public delegate void RpcAuthorizeHandler();
    public delegate void RpcCaptchaHandler(string _imgBase64, string _session);
    public delegate void RpcChangePasswordHandler();
    public delegate void RpcChatWriteHandler(bool _isSuccessfully);
    public delegate void RpcChatStateHandler(bool _isOnline);
    public delegate void RpcChatMessageHandler(ChatMessage _message);
    public delegate void RpcChatCommandHandler(string _command);
    public delegate void RpcCheckUsernameHandler();
    public delegate void RpcConnectionsHandler(byte[] _cert, List<Country> _countries, string _username, string _passwordBase64);
    public delegate void RpcDepositHandler(string _deposit);
    public delegate void RpcErrorHandler(int _errCode);
    public delegate void RpcForwardingsHandler(List<ForwardingIp> _forwardingIps);
    public delegate void RpcForwardingGetPortsHandler(List<ForwardingPort> _ports);
    public delegate void RpcForwardingNewPortHandler();
    public delegate void RpcForwardingSetPortsHandler();
    public delegate void RpcForwardingRemovePortHandler();
    public delegate void RpcFreeHourHandler();
    public delegate void RpcHostPathHandler(string _test);
    public delegate void RpcIpHandler(string _ip, string _country, string _city, bool _isVpn);
    /// <summary>
    /// The lowercase Eldenix.connection.models namespace is distinct from
    /// Eldenix.Connection.Models, because C# namespace names are case-sensitive.
    /// </summary>
    public delegate void RpcIpListHandler(List<Eldenix.connection.models.DynamicIp> _ips);
    public delegate void RpcIpSetHandler();
    /// <summary>
    /// Both limits arrive as strings, so subscribers must parse them before doing any arithmetic.
    /// </summary>
    public delegate void RpcLimitsHandler(string _seconds, string _hours);
    public delegate void RpcLinkAccountHandler();
    public delegate void RpcLinkAccountListHandler(string _code, List<LinkedAccount> _accounts);
    public delegate void RpcLinkAccountRemoveHandler();
    public delegate void RpcPaymethods(string _paycode, Currency _currency);
    public delegate void RpcPresharedConfig(PresharedConfig _presharedConfig);
    public delegate void RpcQuestionList(List<FaqItem> _questions);
    public delegate void RpcRegisterHandler();
    public delegate void RpcSendTicketHandler(bool _success);
    public delegate void RpcSubscriptionsHandler(List<Subscription> _subscriptions);
    public delegate void RpcUploadLogHandler();
    public delegate void RpcVersionHandler(string _versionCode, string _updateURL);
}

namespace Eldenix.RPC.Models
{
    /// <summary>
    /// Members take values 0 to 3 in declaration order, from DAYS 0 to NPB 3; reordering them
    /// changes the numbers that any cast or stored value relies on.
    /// </summary>
    public enum CouponMode
    {
        DAYS,
        BONUS,
        FPB,
        NPB
    }
}
