/*
 * Holds the fixed values the API layer shares: request timing and resend limits, reply status
 * strings, "0"/"1" flag strings and one Command object per server call. Each Command pairs a
 * PUBLIC or PRIVATE type, an HTTP method, a numeric id and the name sent to the server. The ids
 * are grouped by tens (10–14, 20–23, 31–35, 41–47, 51–55, 61, 71, 81–84), and each group sits in
 * its own block below. All of these are static and are created once, when the class is first used.
 */
using System;

namespace Eldenix.api {
    internal static class ApiConstants {
        public const String INNER_API_URL = "aHR0cDovLzE3Mi4xNi4yNTUuMToxMDgwLw==";
        
        public const Int32 REQUEST_TIMEOUT = 8000;
        /// <summary>
        /// Upper bound on resend attempts for a single request.
        /// </summary>
        public const Int32 MAX_RESEND_COUNT = 3;
        public const Int32 RESEND_DELAY = 2000; // 2 seconds
        public const Int32 RESEND_QUEUE_DELAY = 60000; // 1 minute
        
        /// <summary>
        /// Status strings that server replies are compared against. Code that matches replies must
        /// use these exact, case-sensitive values.
        /// </summary>
        public const String STATUS_OK = "OK";
        public const String STATUS_UNAUTHORIZED = "UNAUTH";

        /// <summary>
        /// Flags are sent as the strings "0" and "1" rather than as Boolean values, because request
        /// arguments travel as a string array (Request.args).
        /// </summary>
        public const String DISABLE = "0";
        public const String ENABLE = "1";
        
        /// <summary>
        /// Within the 10–14 group only AUTHORIZE is PRIVATE. The other four are the only PUBLIC
        /// commands in this table.
        /// </summary>
        public static readonly Command AUTHORIZE              = new Command(CommandType.PRIVATE, CommandMethod.POST, 10, "auth");
        public static readonly Command AUTHDATA               = new Command(CommandType.PUBLIC,  CommandMethod.POST, 11, "get_auth_data");
        public static readonly Command CAPTCHA                = new Command(CommandType.PUBLIC,  CommandMethod.POST, 12, "captcha");
        public static readonly Command CHECK_USERNAME         = new Command(CommandType.PUBLIC,  CommandMethod.POST, 13, "checklogin");
        public static readonly Command REGISTER               = new Command(CommandType.PUBLIC,  CommandMethod.POST, 14, "register");

        public static readonly Command CONNECTIONS            = new Command(CommandType.PRIVATE, CommandMethod.POST, 20, "connections");
        public static readonly Command IP                     = new Command(CommandType.PRIVATE, CommandMethod.POST, 21, "ip");
        public static readonly Command LIMITS                 = new Command(CommandType.PRIVATE, CommandMethod.POST, 22, "get_limits");
        public static readonly Command PRESHARED_CONFIG       = new Command(CommandType.PRIVATE, CommandMethod.POST, 23, "get_ps_config");

        public static readonly Command CHAT_READ              = new Command(CommandType.PRIVATE, CommandMethod.POST, 31, "chatread");
        public static readonly Command CHAT_WRITE             = new Command(CommandType.PRIVATE, CommandMethod.POST, 32, "chatwrite");
        public static readonly Command CHAT_STATE             = new Command(CommandType.PRIVATE, CommandMethod.POST, 33, "support_status");
        public static readonly Command FAQ                    = new Command(CommandType.PRIVATE, CommandMethod.POST, 34, "get_questions_list");
        public static readonly Command SEND_TICKET            = new Command(CommandType.PRIVATE, CommandMethod.POST, 35, "send_ticket");

        public static readonly Command ACTIVATE_COUPON        = new Command(CommandType.PRIVATE, CommandMethod.POST, 41, "activate_coupon");
        public static readonly Command ADD_HOUR               = new Command(CommandType.PRIVATE, CommandMethod.POST, 42, "get_hour");
        public static readonly Command PAY_METHODS            = new Command(CommandType.PRIVATE, CommandMethod.POST, 43, "pay_methods");
        public static readonly Command SUBSCRIPTIONS          = new Command(CommandType.PRIVATE, CommandMethod.POST, 44, "get_longs");
        public static readonly Command LINKED_ACCOUNTS        = new Command(CommandType.PRIVATE, CommandMethod.POST, 45, "get_linked_accounts");
        public static readonly Command LINK_ACCOUNT           = new Command(CommandType.PRIVATE, CommandMethod.POST, 46, "link_account");
        public static readonly Command UNLINK_ACCOUNT         = new Command(CommandType.PRIVATE, CommandMethod.POST, 47, "unlink_account");

        public static readonly Command CHANGE_PASSWORD        = new Command(CommandType.PRIVATE, CommandMethod.POST, 51, "changepass");
        public static readonly Command PORT_FORWARDINGS       = new Command(CommandType.PRIVATE, CommandMethod.POST, 52, "get_forwarding_ports");
        public static readonly Command ADD_FORWARDING_PORT    = new Command(CommandType.PRIVATE, CommandMethod.POST, 53, "new_forwarding_port");
        public static readonly Command EDIT_FORWARDING_PORT   = new Command(CommandType.PRIVATE, CommandMethod.POST, 54, "set_forwarding_port");
        public static readonly Command REMOVE_FORWARDING_PORT = new Command(CommandType.PRIVATE, CommandMethod.POST, 55, "del_forwarding_port");

        public static readonly Command CHECK_FOR_UPDATES      = new Command(CommandType.PRIVATE, CommandMethod.POST, 61, "updates");

        public static readonly Command UPLOAD_LOG             = new Command(CommandType.PRIVATE, CommandMethod.POST, 71, "uploadlog");

        /// <summary>
        /// The 81–84 commands are the only ones using GET. Command.isAbleToResend is false for GET,
        /// so these four never qualify for resending, whatever MAX_RESEND_COUNT says.
        /// </summary>
        public static readonly Command FORWADED_PORTS         = new Command(CommandType.PRIVATE, CommandMethod.GET,  81, "get-forwardings");
        public static readonly Command DYNAMIC_IPS            = new Command(CommandType.PRIVATE, CommandMethod.GET,  82, "get-ip-list");
        public static readonly Command SET_DYMANIC_IP         = new Command(CommandType.PRIVATE, CommandMethod.GET,  83, "set-ip");
        public static readonly Command DISABLE_DNS_FILTER     = new Command(CommandType.PRIVATE, CommandMethod.GET,  84, "disable-dns-filter");
    }
}
