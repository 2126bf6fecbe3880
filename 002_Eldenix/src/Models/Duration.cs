/*
 * Holds one duration option as a short code and a price string, and turns both into display text:
 * getValue maps the code to a label built from Lang.current, and getPrice adds a dollar prefix.
 */
using System.Windows;

namespace Eldenix.Models
{
    public class Duration
    {
        public readonly string value;
        public readonly string price;
        public readonly bool isFree;
        public Duration(string _value, string _price)
        {
            this.value = _value;
            this.price = _price;
            // isFree is true only for the code "1h", the same code that getValue shows as "Free
            // hour".
            this.isFree = _value == "1h";
        }

        public string getValue()
        {
            // Each code is a count plus a unit letter; "6m", for example, gives "6 " plus the
            // months label, and any unlisted code returns "code_error".
            switch (this.value)
            {
                case "1h":
                    return "Free hour";
                case "3h":
                    return "3 " + Eldenix.utils.Lang.current.hours23;
                case "1d":
                    return "1 " + Eldenix.utils.Lang.current.day;
                case "1w":
                    return "1 " + Eldenix.utils.Lang.current.week;
                case "1m":
                    return "1 " + Eldenix.utils.Lang.current.month;
                case "2m":
                    return "2 " + Eldenix.utils.Lang.current.months23;
                case "3m":
                    return "3 " + Eldenix.utils.Lang.current.months23;
                case "6m":
                    return "6 " + Eldenix.utils.Lang.current.months;
                case "1y":
                    return "1 " + Eldenix.utils.Lang.current.year;
                default:
                    return "code_error";
            }
        }

        public string getPrice()
        {
            // The price string is used as given, so "4.99" displays as "$4.99".
            return "$" + this.price;
        }
    }
}
