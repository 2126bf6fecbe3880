/*
 * Holds a purchasable plan's id, price and kind, and turns it into localized duration text for
 * display.
 */
using Eldenix.Utils;

namespace Eldenix.RPC.Models
{
    public class Subscription
    {
        /// <summary>
        /// Ids of the fixed-length SIMPLE plans; ToString matches on these exact strings.
        /// </summary>
        public const string
            ID_1_WEEK = "1w", ID_1_MONTH = "1m", ID_2_MONTHS = "2m", ID_6_MONTHS = "6m", ID_1_YEAR = "1y";
        
        public enum SubscriptionType { SIMPLE, PACKET }

        public readonly string id, price;
        public readonly SubscriptionType type;

        public Subscription(string _id, string _price, SubscriptionType _type)
        {
            this.id = _id;
            this.price = _price;
            this.type = _type;
        }

        /// <summary>
        /// SIMPLE plans map a known id to a count plus a localized unit, so "2m" gives "2 "
        /// followed by Lang.current.months23; an unknown id is returned unchanged. PACKET plans
        /// print the id followed by the hours word, so id "10" gives "10 " plus Lang.current.hours.
        /// </summary>
        public override string ToString()
        {
            if (type == SubscriptionType.SIMPLE)
            {
                switch (id)
                {
                    case ID_1_WEEK:         return string.Format("1 {0}", Lang.current.week);
                    case ID_1_MONTH:        return string.Format("1 {0}", Lang.current.month);
                    case ID_2_MONTHS:       return string.Format("2 {0}", Lang.current.months23);
                    case ID_6_MONTHS:       return string.Format("6 {0}", Lang.current.months);
                    case ID_1_YEAR:         return string.Format("1 {0}", Lang.current.year);
                    default:                return id;
                }
            }
            else if (type == SubscriptionType.PACKET)
            {
                return string.Format("{0} {1}", id, Lang.current.hours);
            }
            else return string.Empty;
        }
    }
}
