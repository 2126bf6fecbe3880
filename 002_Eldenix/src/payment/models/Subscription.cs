/*
 * Holds one purchasable plan and turns it into a localized label for display. Timed plans map
 * their id to a count and a unit word, and packet plans show their id as a number of hours.
 */
namespace Eldenix.payment.models
{
    public class Subscription
    {
        public const string ID_1_WEEK = "1w";
        public const string ID_1_MONTH = "1m";
        public const string ID_2_MONTHS = "2m";
        public const string ID_6_MONTHS = "6m";
        public const string ID_1_YEAR = "1y";

        public readonly string id;
        public readonly string price;
        public readonly SubscriptionType type;

        public Subscription(string _id, string _price, SubscriptionType _type) {

            id = _id;
            price = _price;
            type = _type;
        }

        public override string ToString() {
            switch (type) {
                case SubscriptionType.SIMPLE:
                    // A known id gives a label such as "1" followed by the localized week word;
                    // any other timed id is returned unchanged.
                    switch (id) {
                        case ID_1_WEEK: return string.Format("1 {0}", utils.Lang.current.week);
                        case ID_1_MONTH: return string.Format("1 {0}", utils.Lang.current.month);
                        case ID_2_MONTHS: return string.Format("2 {0}", utils.Lang.current.months23);
                        case ID_6_MONTHS: return string.Format("6 {0}", utils.Lang.current.months);
                        case ID_1_YEAR: return string.Format("1 {0}", utils.Lang.current.year);
                    }
                    return id;
                // A packet id "10" becomes "10" followed by the localized hours word.
                case SubscriptionType.PACKET: return string.Format("{0} {1}", id, utils.Lang.current.hours);
            }
            // Any other type gives an empty string.
            return string.Empty;
        }
    }
}
