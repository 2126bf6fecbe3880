/*
 * Keeps the signed-in user's payment code, exchange rate, subscriptions and linked accounts, and
 * turns their prices into display strings. Each request method first clears its cached value,
 * raises the matching event with the value now null, then sends the request through App.getApi.
 * The on* methods store the results and raise the same event again, so listeners should treat a
 * null value as still loading. The payment code is also written to Settings, where
 * openPaymentWebpage reads it.
 */
using Eldenix.api;
using Eldenix.auth;
using Eldenix.payment.models;
using Eldenix.settings;
using Eldenix.utils;
using System.Collections.Generic;
using System.Globalization;

namespace Eldenix.payment {

    public class PaymentManager : IPaymentManager {

        /// <summary>
        /// Error ids passed to the *Failed events; zero means no error.
        /// </summary>
        public const int NO_ERROR = 0;
        public const int ERROR_INCORRECT_COUPON_CODE = 1;
        public const int ERROR_COUPON_ALREDY_ACTIVATED = 2;
        public const int ERROR_COUPON_ACTIVATION_DENIED = 3;
        public const int ERROR_INCORRECT_LINK_CODE = 4;
        public const int ERROR_INCORRECT_LINK_ACCOUNT = 5;
        public const int ERROR_CANNOT_UNLINK_MASTER_ACCOUNT = 6;
        public const int ERROR_INCORRECT_INPUT = 7;

        public event CouponHandler CouponActivated;
        public event ErrorHandler CouponActivationFailed;
        public event VoidHandler SubscriptionsUpdated;
        public event VoidHandler PaymentCodeAndRateUpdated;
        public event VoidHandler LinkedAccountsUpdated;
        public event VoidHandler AccountLinked;
        public event ErrorHandler AccountLinkFailed;
        public event VoidHandler AccountUnlinked;
        public event ErrorHandler AccountUnlinkFailed;


        /// <summary>
        /// Each of these cached values stays null while a request is pending or before the first
        /// response.
        /// </summary>
        private string paymentCode;
        private double? rate = null;
        private List<Subscription> subscriptions;

        private string userLinkCode;
        private List<LinkedAccount> linkedAccounts;

        public List<Subscription> getSubscriptions
        {
            get
            {
                return subscriptions;
            }
        }

        public string getPaymentCode
        {
            get
            {
                return paymentCode;
            }
        }

        public double? getRate
        {
            get
            {
                return rate;
            }
        }

        public string getUserLinkCode
        {
            get
            {
                return userLinkCode;
            }
        }

        public List<LinkedAccount> getLinkedAccounts
        {
            get
            {
                return linkedAccounts;
            }
        }


        /// <summary>
        /// Loads data through two paths: on every later Authorized event, and straight away if the
        /// user is already authorized when the object is built.
        /// </summary>
        public PaymentManager()
        {
            AuthManager.Authorized += () =>
            {
                updatePaymentCodeAndRate();
                updateSubscriptions();
            };
            if (App.getAuthManager.IsAuthorized)
            {
                updatePaymentCodeAndRate();
                updateSubscriptions();
            }
        }


        public void activateCoupon(string _couponCode)
        {
            App.getApi.rActivateCoupon(_couponCode);
        }

        /// <summary>
        /// Settings.paycode is cleared and saved too, so the payment page cannot be opened with a
        /// stale code until onPaymethods supplies the new one.
        /// </summary>
        public void updatePaymentCodeAndRate()
        {
            paymentCode = null;
            Settings.paycode = null;
            Settings.save();
            rate = null;
            PaymentCodeAndRateUpdated?.Invoke();
            App.getApi.rPaymethods();
        }

        public void updateSubscriptions()
        {
            subscriptions = null;
            SubscriptionsUpdated?.Invoke();
            App.getApi.rSubscriptions();
        }

        /// <summary>
        /// Clears the subscriptions and notifies listeners but sends no request; the list stays
        /// null until updateSubscriptions runs.
        /// </summary>
        private void invalidateSubscriptions()
        {
            subscriptions = null;
            SubscriptionsUpdated?.Invoke();
        }

        public void updateLinkedAccounts()
        {
            linkedAccounts = null;
            LinkedAccountsUpdated?.Invoke();
            App.getApi.rLinkedAccounts();
        }

        public void linkAccount(string _code)
        {
            linkedAccounts = null;
            LinkedAccountsUpdated?.Invoke();
            App.getApi.rLinkAccount(_code);
        }

        public void unlinkAccount(string _accountId)
        {
            linkedAccounts = null;
            LinkedAccountsUpdated?.Invoke();
            App.getApi.rUnlinkAccount(_accountId);
        }

        /// <summary>
        /// For example, price "4.99" and rate 75 give 374.25, which is shown as currency in the
        /// user's current culture after "$4.99 ≈ ". The price is parsed with the invariant culture,
        /// so "." is always the decimal separator, and a non-numeric price throws FormatException.
        /// With no rate, only the dollar price is returned.
        /// </summary>
        public string getPrice(Subscription _subscription)
        {
            if (rate != null)
            {
                double price = double.Parse(_subscription.price, CultureInfo.InvariantCulture);
                double convertedPrice = price * (double)rate;
                return "$" + _subscription.price + " ≈ " + string.Format("{0:0.00}", convertedPrice.ToString("c", CultureInfo.CurrentCulture.NumberFormat));
            }
            return "$" + _subscription.price;
        }

        /// <summary>
        /// While Settings.paycode is null, the code segment concatenates as empty, so the URL ends
        /// in "/" or "/-id".
        /// </summary>
        public static void openPaymentWebpage(Subscription _subscription = null)
        {
            if (_subscription == null)
            {
                Urls.openUrlIgnoringErrors(Urls.PAYMENTS + "/" + Settings.paycode);
            }
            else
            {
                Urls.openUrlIgnoringErrors(Urls.PAYMENTS + "/" + Settings.paycode + "-" + _subscription.id);
            }
        }




        public void onCouponActivated(List<Coupon> _coupons)
        {
            CouponActivated?.Invoke(_coupons);
        }

        public void onCouponActivativationFailed(int _couponActivationErrorId)
        {
            CouponActivationFailed?.Invoke(_couponActivationErrorId);
        }

        /// <summary>
        /// A successful hour addition changes what the connection manager may allow, so its limits
        /// are refetched.
        /// </summary>
        public void onHourAdded()
        {
            App.getConnectionManager.updateLimits();
        }

        public void onHourAddFailed()
        {
        }

        /// <summary>
        /// A null rate is stored as given, and getPrice then shows dollars only.
        /// </summary>
        public void onPaymethods(double? _rate, string _paymentCode)
        {
            rate = _rate;
            paymentCode = _paymentCode;
            Settings.paycode = _paymentCode;
            Settings.save();
            PaymentCodeAndRateUpdated?.Invoke();
        }

        public void onSubscribtions(List<Subscription> _subscriptions)
        {
            subscriptions = _subscriptions;
            SubscriptionsUpdated?.Invoke();
        }

        public void onLinkedAccounts(string _userLinkCode, List<LinkedAccount> _linkedAccounts)
        {
            this.userLinkCode = _userLinkCode;
            this.linkedAccounts = _linkedAccounts;
            LinkedAccountsUpdated?.Invoke();
        }

        /// <summary>
        /// After a link or unlink, the linked-accounts list is refetched, but subscriptions are
        /// only cleared and are not refetched here.
        /// </summary>
        public void onAccountLinked()
        {
            AccountLinked?.Invoke();
            App.getApi.rLinkedAccounts();
            invalidateSubscriptions();
        }

        /// <summary>
        /// The list is refetched even on failure, because linkAccount already cleared it.
        /// </summary>
        public void onAccountLinkFailed(int _accountLinkErrorId)
        {
            AccountLinkFailed?.Invoke(_accountLinkErrorId);
            App.getApi.rLinkedAccounts();
        }

        public void onAccountUnlinked()
        {
            AccountUnlinked?.Invoke();
            App.getApi.rLinkedAccounts();
            invalidateSubscriptions();
        }

        public void onAccountUnlinkFailed(int _accountUnlinkErrorId)
        {
            AccountUnlinkFailed?.Invoke(_accountUnlinkErrorId);
            App.getApi.rLinkedAccounts();
        }

    }

}
