using System.Collections.Generic;

namespace Eldenix.Utils
{
    /// <summary>
    /// Converts an API currency code to the code this program uses.
    /// </summary>
    public class CurrencyMapper
    {
        private static Dictionary<string, string> map = new Dictionary<string, string>()
        {
            { "BGN", "BGL" },
            { "RON", "ROL" },
            { "RUB", "RUR" },
            { "BYR", "BYB" },
            { "VEF", "VEB" }
        };

        public static string mapCode(string _apiCode)
        {
            // Only the listed codes change; "RUB" becomes "RUR", while "USD" passes through
            // unchanged. A null code makes ContainsKey throw.
            if (map.ContainsKey(_apiCode)) return map[_apiCode];
            else return _apiCode;
        }
    }
}
