/*
 * Lists the callbacks for payment results: coupon activation, adding an hour, pay methods,
 * subscriptions, and linking or unlinking accounts. Every failure carries an int error id, except
 * a failure to add an hour.
 */
using Eldenix.api;
using System.Collections.Generic;
using Eldenix.payment.models;

namespace Eldenix.payment
{
    public interface IPaymentManager
    {
        void onCouponActivated(List<Coupon> _coupons);

        void onCouponActivativationFailed(int _couponActivationErrorId);

        void onHourAdded();

        void onHourAddFailed();

        /// <summary>
        /// The rate is nullable, so a handler must allow for a missing value; the payment code
        /// arrives with it.
        /// </summary>
        void onPaymethods(double? _rate, string _paymentCode);

        void onSubscribtions(List<Subscription> _subscriptions);

        /// <summary>
        /// Carries the user's own link code along with the list of accounts already linked.
        /// </summary>
        void onLinkedAccounts(string _userLinkCode, List<LinkedAccount> _linkedAccounts);

        void onAccountLinked();

        void onAccountLinkFailed(int _accountLinkErrorId);

        void onAccountUnlinked();

        void onAccountUnlinkFailed(int _accountUnlinkErrorID);
    }

}
