/*
 * Turns a tech-support command string into an action and a text reply. process matches the string
 * against the constants below and calls one handler. It then puts the current local time on the
 * first line of the reply. Some handlers gather diagnostics: connection state, IP, the connection
 * log, the exception log file, or ipconfig and route output taken from a hidden cmd process.
 * Others act on the application, opening windows, reloading connections, or installing and
 * removing the TAP driver.
 */
using Eldenix.Connection;
using Eldenix.Logs;
using Eldenix.Preferences;
using Eldenix.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Eldenix.Techsupport
{
    /// <summary>
    /// Command processor to process commands from tech-support
    /// </summary>
    public static class CommandProcessor
    {
        /// <summary>
        /// These values are matched exactly and case-sensitively by the switch in process.
        /// </summary>
        public const string CLEAR                = "clear";
        public const string CONNECTION_STATE     = "constate";
        public const string CONNECTIONS_RELOAD   = "connections_reload";
        public const string GET_EXCEPTIONS       = "getexceptions";
        public const string GET_IP               = "getip";
        public const string IPCONFIG             = "ipconfig";
        public const string LOG                  = "log";
        public const string ROUTE                = "route";
        public const string SHOW_MAIN            = "showmain";
        public const string SHOW_PAY             = "showpay";
        public const string SHOW_SETTINGS        = "showsettings";
        public const string TAP_INSTALL          = "tapinstall";
        public const string TAP_REMOVE           = "tapremove";

        /// <summary>
        /// Lists the six commands that reload connections, open windows or change the TAP driver,
        /// as distinct from those that only read state.
        /// </summary>
        public static readonly List<string> ASK_BEFORE_PROCESS = new List<string>
        {
            CONNECTIONS_RELOAD,
            SHOW_MAIN,
            SHOW_PAY,
            SHOW_SETTINGS,
            TAP_INSTALL,
            TAP_REMOVE
        };

        /// <summary>
        /// An unknown string yields "Command X not defined" rather than an error. For "getip" the
        /// reply is "&lt;time&gt;\nCommand GETIP processed\n&lt;ip&gt;". Handlers without their own
        /// try, such as the reload and TAP handlers, let exceptions reach the caller.
        /// </summary>
        public static string process(string _command)
        {
            string res;

            switch (_command)
            {
                case CLEAR:               res = processClear(); break;
                case CONNECTION_STATE:    res = processConnection_State(); break;
                case CONNECTIONS_RELOAD:  res = processConnections_Reload(); break;
                case GET_EXCEPTIONS:      res = processGet_Exceptions(); break;
                case GET_IP:              res = processGet_IP(); break;
                case IPCONFIG:            res = processIpconfig(); break;
                case LOG:                 res = processLog(); break;
                case ROUTE:               res = processRoute(); break;
                case SHOW_MAIN:           res = processShowMain(); break;
                case SHOW_PAY:            res = processShowPay(); break;
                case SHOW_SETTINGS:       res = processShowSettings(); break;
                case TAP_INSTALL:         res = processTapInstall(); break;
                case TAP_REMOVE:          res = processTapRemove(); break;

                default:
                    res = string.Format("Command {0} not defined", _command);
                    break;
            }

            // DateTime.Now is formatted with the current culture, so the timestamp layout depends
            // on the machine's settings.
            return string.Format("{0}\n{1}", DateTime.Now, res);
        }

        /// <summary>
        /// Delete *.ovpn and *.p12 files, refrech connections list
        /// </summary>
        /// <returns></returns>
        private static string processClear()
        {
            // The outer catch covers failures listing the directory or refreshing connections.
            // Per-file failures are skipped, so the remaining files are still deleted and success
            // is still reported.
            try
            {
                var files = new List<FileInfo>();
                var dir = new DirectoryInfo(App.WORK_DIR);

                // Both patterns are collected before any deletion starts.
                files.AddRange(dir.GetFiles("*.ovpn"));
                files.AddRange(dir.GetFiles("*.p12"));

                foreach (var f in files)
                {
                    try
                    {
                        File.Delete(f.FullName);
                    }
                    catch { /* NOP */ }
                }

                // Refreshing after deletion makes the connection list reflect the removed files.
                Connector.refreshConnections();

                return "Command CLEAR processed";
            }
            catch
            { }

            return "Command CLEAR failed";
        }

        /// <summary>
        /// Returns connection sate
        /// </summary>
        /// <returns></returns>
        private static string processConnection_State()
        {
            return "Command CONSTATE processed\n" + Connector.getState;
        }

        /// <summary>
        /// Refresh connections list
        /// </summary>
        /// <returns></returns>
        private static string processConnections_Reload()
        {
            Connector.refreshConnections();
            return "Command CONNECTIONS_RELOAD processed";
        }

        /// <summary>
        /// Returns app log
        /// </summary>
        /// <returns></returns>
        private static string processGet_Exceptions()
        {
            try
            {
                // Flushing first writes the in-memory debug and exception items to the file before
                // the whole file is read back. A failure in either step returns the failure text.
                Log.flush();
                return "Command GETEXCEPTIONS processed\n" + File.ReadAllText(App.LOG_FILE);
            }
            catch
            {
                return "Command GETEXCEPTIONS failed, Can't read log file. See log for more info";
            }
        }

        /// <summary>
        /// Return current network state
        /// </summary>
        /// <returns></returns>
        private static string processGet_IP()
        {
            return "Command GETIP processed\n" + Connector.getIp;
        }


        /// <summary>
        /// Returns ipconfig output
        /// </summary>
        /// <returns></returns>
        private static string processIpconfig()
        {
            // The reply contains everything cmd writes, not only the ipconfig output.
            var res = processConsoleCommand("ipconfig /all");
            return "Command IPCONFIG processed\n" + res;
        }

        /// <summary>
        /// Returns connection log
        /// </summary>
        private static string processLog()
        {
            return "Command LOG processed\n" + ConnectionLog.getLog();
        }

        /// <summary>
        /// Returns route output. Used redirect for using utf-8 encoding
        /// </summary>
        /// <returns></returns>
        private static string processRoute()
        {
            var res = processConsoleCommand("route print");
            return "Command ROUTE processed\n" + res;
        }

        /// <summary>
        /// Open main window
        /// </summary>
        /// <returns></returns>
        private static string processShowMain()
        {
            App.openMainWindow();
            return "Command SHOWMAIN processed";
        }

        /// <summary>
        /// Open purchase page
        /// </summary>
        /// <returns></returns>
        private static string processShowPay()
        {
            // Passes an empty string as the argument.
            App.openPay("");
            return "Command SHOWPAY processed";
        }

        /// <summary>
        /// Open options window
        /// </summary>
        /// <returns></returns>
        private static string processShowSettings()
        {
            App.openPreferencesWindow();
            return "Command SHOWSETTINGS processed";
        }

        /// <summary>
        /// Install TAP driver
        /// </summary>
        /// <returns></returns>
        private static string processTapInstall()
        {
            TapController.install();
            return "Command TAPINSTALL processed";
        }

        /// <summary>
        /// Remove installed TAP driver
        /// </summary>
        /// <returns></returns>
        private static string processTapRemove()
        {
            TapController.remove();
            return "Command TAPREMOVE processed";
        }

        /// <summary>
        /// Execute console command
        /// </summary>
        /// <param name="_command"></param>
        /// <returns></returns>
        public static string processConsoleCommand(string _command)
        {
            // Starts cmd with no window and redirected input and output, then sends one line. chcp
            // 65001 switches the console to the UTF-8 code page, which matches
            // StandardOutputEncoding, so non-ASCII output decodes correctly. Any exception,
            // including a failure to start cmd, is returned as its ToString text instead of being
            // thrown.
            try
            {
                var info = new ProcessStartInfo("cmd")
                {
                    StandardOutputEncoding = Encoding.GetEncoding(65001),
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var proc = Process.Start(info))
                {
                    var sIn = proc.StandardInput;

                    // With &&, each part runs only if the previous one succeeded, so a failing
                    // command also skips exit.
                    sIn.WriteLine("chcp 65001 && " + _command + " && exit");

                    sIn.Flush();
                    // Closing standard input ends cmd's input, so the process can finish even when
                    // exit did not run.
                    sIn.Close();

                    // ReadToEnd blocks until cmd closes its output, which happens only when the
                    // process ends.
                    return proc.StandardOutput.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }
    }
}
