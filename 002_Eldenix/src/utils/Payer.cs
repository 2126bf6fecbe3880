/*
 * Collects the subscription list and currency that arrive through two RPC events and turns
 * subscription prices into local-currency text. The static constructor attaches both handlers
 * before sending the two requests, so no reply can arrive unhandled. eInitialized fires from
 * whichever handler runs once both values are present, and again on any later event. The
 * paymethods reply also saves a paycode into Pref when none is stored yet.
 */
using Eldenix.RPC;
using System;
using System.Collections.Generic;
using System.Globalization;
using Eldenix.RPC.Models;

namespace Eldenix.Utils {
    public class Payer {

        private static List<Subscription> subscriptions;
        private static Currency currency;

        static Payer() {
            Eldenix.RPC.Rpc.eSubscriptions += rpc_eSubscriptions;
            Eldenix.RPC.Rpc.ePaymethods += rpc_ePaymethods;
            Eldenix.RPC.Rpc.rSubscriptions();
            Eldenix.RPC.Rpc.rPaymethods();
        }

        private static void rpc_eSubscriptions(List<Subscription> _subscriptions) {
            subscriptions = _subscriptions;

            if (hasInitialized) {
                eInitialized?.Invoke();
            }
        }

        private static void rpc_ePaymethods(string _paycode, Currency _currency) {
            // An existing paycode is never replaced; touching Pref here also triggers its one-time
            // load.
            if (String.IsNullOrEmpty(Preferences.Pref.paycode)) {
                Preferences.Pref.paycode = _paycode;
                Preferences.Pref.save();
            }

            currency = _currency;

            if (hasInitialized) {
                eInitialized?.Invoke();
            }
        }

        public static List<Subscription> getSubscriptions {
            get { return subscriptions; }
        }
        public static event SimpleHandler eInitialized;

        /// <summary>
        /// Callers should check this before getSubscriptions, which stays null until the first
        /// reply.
        /// </summary>
        public static bool hasInitialized {
            get { return subscriptions != null && currency != null; }
        }

        public static string localize(Subscription _subscription) {
            if (currency != null) {
                double price = 0d;
                // A comma decimal is turned into a dot and parsed invariantly; an unparsable price
                // leaves price at 0. For example, "9,99" with rate 3 gives 29.97, shown in the
                // current culture's currency format followed by "≈ $9,99".
                double.TryParse(_subscription.price.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out price);
                price = price * currency.rate;
                price = Math.Round(price, 2);
                return String.Format("{0} ≈ ${1}", price.ToString("c", System.Globalization.CultureInfo.CurrentCulture.NumberFormat), _subscription.price);
            } else {
                return "$" + _subscription.price;
            }
        }

    }
}
