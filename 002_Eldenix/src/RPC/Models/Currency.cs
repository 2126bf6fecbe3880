/*
 * Holds a currency code, name and rate. The rate is parsed with the current culture, without group
 * separators; on failure it is retried with dots turned into commas, and it stays 0 if that also fails.
 */
namespace Eldenix.RPC.Models {
    public class Currency {

        public readonly string code;
        public readonly string name;
        public readonly double rate;

        public Currency(string _code, string _name, string _rate) {
            code = _code;
            name = _name;
            try {
                rate = double.Parse(_rate, System.Globalization.NumberStyles.Float);
            } catch {
                double.TryParse(_rate.Replace('.', ','), out rate);
            }
        }
    }
}
