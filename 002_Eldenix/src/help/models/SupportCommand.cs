/*
 * Represents a command sent by support in the chat and runs it through CommandProcessor. Commands
 * listed in MUST_PROVIDE_LOG run at once in the constructor; any other command waits until process
 * is called, with IsAllowed left for outside code to set. Processing stores a local timestamp plus
 * the processor's output in ProcessingLog.
 */
using Eldenix.help.utils;
using Eldenix.utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldenix.help.models
{
    /// <summary>
    /// Команда, отправленная от техподдержки.
    /// </summary>
    public class SupportCommand : ChatItem
    {
        #region CONST

        private const string RELOAD_CONNECTIONS_WITH_CERT = "clear";
        private const string RELOAD_CONNECTIONS = "connections_reload";

        private const string GET_ERRORS_LOG = "getexceptions";

        private const string GET_CONNECTION_LOG = "log";
        private const string GET_CONNECTION_STATE = "constate";

        private const string GET_IP = "getip";

        private const string RUN_IPCONFIG = "ipconfig";
        private const string RUN_ROUTE = "route";

        private const string SHOW_MAIN_WINDOW = "showmain";
        private const string SHOW_SETTINGS_WINDOW = "showsettings";

        private const string INSTALL_TAP = "tapinstall";
        private const string REMOVE_TAP = "tapremove";

        /// <summary>
        /// Matching is exact and case-sensitive string equality. Commands such as clear, tapinstall
        /// or showmain are absent from this list, so they are not run at construction.
        /// </summary>
        private static readonly List<string> MUST_PROVIDE_LOG = new List<string>
        {
            GET_ERRORS_LOG,
            GET_CONNECTION_LOG,
            GET_CONNECTION_STATE,
            GET_IP,
            RUN_IPCONFIG,
            RUN_ROUTE,
        };

        #endregion

        public bool IsProcessed { get; private set; }
        public string ProcessingLog { get; private set; }

        //handly
        public bool? IsAllowed { get; set; }

        public string Command
        {
            get
            {
                return Content;
            }
        }

        public SupportCommand(string _command)
            : base(ChatItemTypes.SUPPORT_COMMAND, _command)
        {
            if (MUST_PROVIDE_LOG.Contains(_command))
            {
                process();
            }
        }

        /// <summary>
        /// May run more than once; each call replaces ProcessingLog rather than adding to it.
        /// </summary>
        public void process()
        {
            IsProcessed = true;
            // The time uses the current culture's default format and is followed by a space.
            ProcessingLog = DateTime.Now.ToString() + " ";
            ProcessingLog += CommandProcessor.process(Command);
        }
    }
}
