/*
 * Shared patterns: an anchored email pattern and an unanchored digit pattern that matches any
 * string containing a digit.
 */
using System.Text.RegularExpressions;

namespace Eldenix.utils {

    public static class Regexes {

        public static readonly Regex EMAIL = new Regex(@"^(([^<>()[\]\\.,;:\s@\""]+(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])|(([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,}))$");
        public static readonly Regex DIGITS = new Regex(@"[0-9]+");

    }

}
