/*
 * Holds the site addresses and opens them in the shell's default handler.
 */
using System;
using System.Diagnostics;

namespace Eldenix.utils {

    public static class Urls {

        public const string MAINPAGE = @"https://www.vpnclient.example";
        public const string GET_FREE_HOURS_TUTORIAL = @"https://www.vpnclient.example/index/get-free-hours/";
        public const string HELP = @"https://www.vpnclient.example/docs/how-to-use/";
        public const string RECOVER_PASSWORD = @"https://www.vpnclient.example/index/recover/";
        public const string PAYMENTS = @"https://pay.vpnclient.example";

        /// <summary>
        /// Any failure to start the process is swallowed, so callers get no sign that the page did
        /// not open.
        /// </summary>
        public static void openUrlIgnoringErrors(string _url) {
            try {
                Process.Start(_url);
            } catch (Exception) {
            }
        }
    }
}
