/*
 * Declares the callback signatures that carry API results, one for each result shape, plus the
 * request-method and access-level enums that describe a command. Each delegate has the same
 * parameters as an on-method of a manager interface, so a method such as
 * IConnectionManager.onConnections or IPaymentManager.onPaymethods can be passed directly as the
 * delegate.
 */
using Eldenix.connection.models;
using System.Collections.Generic;
using Eldenix.payment.models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using Eldenix.log.models;
using Eldenix.settings.models;
using Eldenix.help.models;
using Eldenix.utils;

namespace Eldenix.api
{
    public delegate void AuthDataHandler(string _username, string _password, string _paymentCode);

    public delegate void CaptchaHandler(string _base64CaptchaImage, string _captchaSession);

    public delegate void ChatItemsHandler(List<ChatItem> _chatItems);

    /// <summary>
    /// Members match by name the standard HTTP request methods a command can use.
    /// </summary>
    enum CommandMethod
    {
        GET, POST, PUT, DELETE
    }

    /// <summary>
    /// Members take the values 0, 1 and 2 in declared order, so reordering them changes any stored
    /// or compared number.
    /// </summary>
    enum CommandType
    {
        PUBLIC, MIXED,  PRIVATE
    }

    /// <summary>
    /// The certificate arrives as raw bytes, together with the country list and the username and
    /// password for the tunnel.
    /// </summary>
    public delegate void ConnectionsHandler(byte[] _certificate, List<Country> _countries, string _connectionUsername, string _connectionPassword);

    public delegate void CouponHandler(List<Coupon> _coupons);

    public delegate void DynamicIpsHandler(List<DynamicIp> _dynamicIps);

    public delegate void FaqHandler(List<FaqItem> _faqItems);

    public delegate void ForwardedPortsHandler(List<ForwardedPort> _forwardedPorts);

    public delegate void IpHandler(IpDetails _ipDetails);

    /// <summary>
    /// Time is given twice, as seconds and as hours, in two separate ints.
    /// </summary>
    public delegate void LimitsHandler(int _availableSeconds, int _availableHours);

    public delegate void LinkedAccountsHandler(string _userLinkCode, List<LinkedAccount> _linkedAccounts);

    public delegate void PayMethodsHandler(double? _rate, string _paymentCode);

    public delegate void PortForwardingsHandler(List<PortForwarding> _portForwardings);

    public delegate void PresharedConfigHandler(PresharedConfig _presharedConfig);

    public delegate void SubscriptionHandler(List<Subscription> _subscriptions);
}
