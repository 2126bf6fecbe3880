/*
 * Holds every user-visible interface string as a public field with an English default, and
 * replaces the whole set at runtime from an XML resource chosen by language code. load picks the
 * code in this order: the argument, then the saved preference, then the OS culture. It
 * deserializes the matching resource into the static current instance, writes the resolved code
 * back to preferences and only then raises LanguageChanged, so listeners can re-read their text.
 * save walks the same fields through reflection to build XML in the shape load reads.
 */
using Eldenix.Preferences;
using Eldenix.Properties;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Eldenix.Utils
{
    /// <summary>
    /// XmlRoot "lang" requires the resource document's root to be &lt;lang&gt;, and each public
    /// field maps to a child element with the same name; elements missing from a resource keep the
    /// English initializer value, so a partial translation still shows English for the missing
    /// keys.
    /// </summary>
    [XmlRoot("lang")]
    public sealed class Lang
    {
        /// <summary>
        /// Static, so a subscriber attaches once for the whole application; it is raised at the end
        /// of a successful load, after current and Pref.lang already hold the new values, and it is
        /// not raised when deserialization throws.
        /// </summary>
        public static event LanguageChangedHandler LanguageChanged;

        /// <summary>
        /// These codes are the case labels of the switch in load. EN has no case of its own and
        /// reaches default, which selects the English resource just as any unmatched code does.
        /// </summary>
        public const string DE = "de";
        public const string EN = "en";
        public const string ES = "es";
        public const string FR = "fr";
        public const string IT = "it";
        public const string PT = "pt";
        public const string RU = "ru";
        public const string CH = "ch";
        public const string TR = "tr";
        public const string AR = "ar";
        public const string JA = "ja";
        public const string KO = "ko";
        public const string HI = "hi";

        /// <summary>
        /// The active string set; it stays null until the first load succeeds and keeps its
        /// previous value if a later load throws.
        /// </summary>
        public static Lang current;

        /// <summary>
        /// Read from the root element's code attribute; load copies it into Pref.lang, so the saved
        /// preference is the code the resource declares rather than the code that was requested.
        /// </summary>
        [XmlAttribute("code")]
        public string lang_code = string.Empty;

        public string minute = "minute";
        public string minutes23 = "minutes";
        public string minutes = "minutes";
        public string hour = "hour";
        public string hours23 = "hours";
        public string hours = "hours";
        public string day = "day";
        public string days23 = "days";
        public string days = "days";
        public string week = "week";
        public string month = "month";
        public string months23 = "months";
        public string months = "months";
        public string year = "year";
        public string years23 = "years";
        public string years = "years";

        public string connect = "Connect";
        public string connecting = "Connecting…";
        public string disconnect = "Disconnect";
        public string disconnecting = "Disconnecting…";

        public string connected = "Connected";
        public string disconnected = "Disconnected";

        public string auto = "Automatically";
        public string back = "Back";
        public string buy = "Buy";
        public string cancel = "Cancel";
        public string edit = "Edit";
        public string exit = "Exit";
        public string help = "Help";
        public string internal_server_error = "Internal server error";
        public string loading = "Loading…";
        public string payment = "Payment";
        public string refresh = "Refresh";
        public string remove = "Remove";
        public string settings = "Settings";
        public string technical_support = "Technical support";
        public string waiting_for_internet_connection = "Waiting for connection to the Internet";

        public string about = "About";
        /// <summary>
        /// version, added_days, ask_to_process_command and ask_to_upload_log contain a {0}
        /// placeholder; a translated resource has to keep it, or the value meant for that slot is
        /// dropped from the text.
        /// </summary>
        public string version = "Version {0}";
        public string description = "Description";
        public string description_message = "Nobody will know where are you from.\nProtect your Interner data with strong 256-bit encryption.\nUse any site you needed without any limitations.\nRemove banners.";

        public string log_in = "Log In";
        public string registration = "Registration";
        public string username = "Username";
        public string password = "Password";
        public string forgot_password = "Forgot password?";
        public string confirm_password = "Confirm password";
        public string click_to_refresh_captcha_image = "Click to refresh captcha image";
        public string enter_code = "Enter a code";
        public string authorization_in_progress = "Authorization…";
        public string registration_in_progress = "Registration…";
        public string all_fields_should_be_filled_in = "All fields should be filled in";
        public string passwords_do_not_match = "Passwords do not match";
        public string wrong_username = "Wrong username. It must be a valid e-mail address";
        public string authorization_failed = "Authorization failed. Please, check username and password you enter";
        public string user_already_exists = "User with the same name already exists. Check another username";
        public string email_not_supported = "The selected mail domain is not supported. Please select another mail domain";
        public string wrong_verification_code = "Wrong verification code. Please enter the code on the picture again";
        public string session_has_expired = "Session has expired. Please enter the code on the picture again";

        public string change_password = "Change password";
        public string old_password = "Old password";
        public string new_password = "New password";
        public string changing_password = "Changing password…";
        public string wrong_old_password = "Wrong old password";
        
        public string coupon_activation = "Coupon activation";
        public string enter_coupon_code = "Enter the coupon code";
        public string activate = "Activate";
        public string result = "Result";
        public string coupon_validation = "Coupon validating…";
        public string added_days = "Added Premium subscription for the period of {0}";
        public string added_lifetime = "Added permanent bonus to the subscriptions term";
        public string enter_correct_code = "Enter the correct code";
        public string entered_coupon_is_not_valid = "Entered coupon is not valid";
        public string entered_coupon_is_already_activated = "Entered coupon is already activated";
        public string coupon_activation_denied = "Coupon activation denied";

        public string manuals_on_site = "Manuals on the site";
        public string click_to_go_to_site = "Click to go to site";

        public string time_left = "Time left";
        public string click_to_refresh = "Click to refresh";
        public string hours_free = "Hours";
        public string get_free_hours = "Get";

        public string your_location = "Your location";
        public string country = "Country:";
        public string city = "City:";
        public string selected_country = "Selected country";

        public string select_country_or_server = "Select country or server";
        public string click_to_select_country = "Click to select country or server";
        public string country_is_not_available_in_free_mode = "This country is not available in free mode";
        public string no_connection_to_internet = "No connection to Internet";
        public string click_to_select_server = "Click to select specific server";
        public string sort = "Sort";
        public string by_name = "By name";
        public string by_priority = "By priority";
        public string initialization = "Initialization…";

        public string chat_title = "Technical support chat";
        public string chat_operator = "Operator";
        public string chat_offline = "offline";
        public string chat_online = "online";
        public string send = "Send";
        public string chat_keys_hint = "Press Enter to send, Ctrl+Enter to new line";
        public string you = "You";
        public string support = "Support";
        public string command = "Command";
        public string done = "done";
        public string disallowed = "disallowed";
        public string new_incoming_message = "New incoming message";
        public string command_dialog_title = "Techical support command";
        public string ask_to_process_command = "Technical support ask to perform {0} command. Continue?";
        public string ask_to_upload_log = "Command {0} was processed. Upload report to technical support?";

        public string settings_main = "General";
        public string interface_language = "Interface language";
        public string options = "Options";
        public string autorun_with_windows = "Autorun with Windows";
        public string autoconnect_on_startup = "Autoconnect on application startup";
        public string show_main_window_on_startup = "Show main window on application startup";
        public string show_notifications = "Show notifications";

        public string settings_account = "Account";
        public string your_account = "Your account";
        public string change_account = "Change account";
        public string link_accounts = "Link accounts";
        public string your_code = "Your code";
        public string enter_code_to_link = "Enter code which you want to link to";
        public string link = "Link";
        public string linked_accounts = "Linked accounts";

        public string settings_connection = "Connection";
        public string proxy_settings = "Proxy settings";
        public string use_system_proxy = "Use system proxy settings";
        public string do_not_use_proxy = "Do not use proxy";
        public string manual_proxy_setup = "Manual proxy setup";
        public string host = "Host";
        public string port = "Port";
        public string connection_protocol = "Connection protocol";
        public string connection_control = "Connection control";
        public string shutdown_network_interface = "Shutdown network interface on VPN failure";
        public string use_antidpi = "Use anti-DPI mode";
        public string disable_dns_filter = "Disable DNS filter";

        public string settings_portforwarding = "Portforwarding";
        public string enter_port_number = "Enter port number for adding new port";
        public string add_port = "Add port";
        public string available_ports = "Available ports";
        public string restore_defaults = "Restore defaults";
        public string input_dialog = "Input dialog";
        public string input_port_number = "Input port number";
        public string in_port = "In port";
        public string out_port = "Out port";

        public string warning = "Warning";
        public string warning_default_settings = "Do you really want to load default settings?";

        public string connect_to = "Connect to…";
        public string open_main_mindow = "Open main window";
        public string close_application = "Close application";
        public string refreshing = "Refreshing…";
        public string vpn_disconnected = "VPN has disconnected";
        public string vpn_connected = "VPN has connected";

        public string popular_questions = "Popular questions";
        public string answer_not_found = "I have not found the answer to my question";
        public string leave_a_message = "Leave a message";
        public string ticket_excuse = "Currently all our technical-support operators are offline, sorry. You can leave message and we contact to you as soon as it's possible";
        public string your_email = "Your contact e-mail";
        public string message = "Message";
        public string sending = "Sending…";
        public string message_sent = "Message successfully sent";
        public string failed_to_send_ticket = "Failed to send ticket";
        public string close = "Close";

        /// <summary>
        /// The private constructor means instances are only created inside this class, here by the
        /// XmlSerializer in load, which then overwrites the initializer defaults with the
        /// resource's values.
        /// </summary>
        Lang() { }

        /// <summary>
        /// Загружает файл локализации с указанным языком
        /// </summary>
        /// <param name="_languageCode">необязательный параметр</param>
        public static void load(string _languageCode = null)
        {
            // задаем язык из настроек если не указан другой
            if (string.IsNullOrEmpty(_languageCode))
                _languageCode = !string.IsNullOrEmpty(Pref.lang) ? Pref.lang : System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

            // Declared before the try so the finally block can tell whether the reader was ever
            // created.
            StringReader fl = null;
            XmlSerializer ser = null;

            string lang;

            // Matching is exact and case-sensitive. "zh", the two-letter name CultureInfo reports
            // for Chinese, shares the CH resource, while "DE" or an unknown code such as "xx"
            // falls to the English resource. For example, a call to load() with an empty Pref.lang
            // on a system whose culture is Russian yields "ru" and therefore Resources.lang_ru.
            switch (_languageCode)
            {
                case AR: lang = Resources.lang_ar;break;
                case CH: case "zh": lang = Resources.lang_ch; break;
                case DE: lang = Resources.lang_de; break;
                case ES: lang = Resources.lang_es; break;
                case FR: lang = Resources.lang_fr; break;
                case HI: lang = Resources.lang_hi; break;
                case IT: lang = Resources.lang_it; break;
                case JA: lang = Resources.lang_ja; break;
                case KO: lang = Resources.lang_ko; break;
                case PT: lang = Resources.lang_pt; break;
                case RU: lang = Resources.lang_ru; break;
                case TR: lang = Resources.lang_tr; break;
                default: lang = Resources.lang_en; break;
            }

            try
            {
                // The resource is XML text held as a string, so a StringReader feeds it to the
                // serializer without any file access.
                fl = new StringReader(lang);
                ser = new XmlSerializer(typeof(Lang));

                // current is replaced only after parsing completes, so a malformed resource throws
                // here and leaves both current and Pref.lang as they were.
                current = (Lang)ser.Deserialize(fl);
                // Storing the resource's own code means a later load() with no argument returns to
                // this language without consulting the OS culture again, provided that code
                // attribute is not empty.
                Pref.lang = current.lang_code;

                // сообщаем о смене языка
                if (LanguageChanged != null)
                    LanguageChanged();
            }
            finally
            {
                // Runs on success and on failure. Exceptions from deserialization are not caught
                // here and reach the caller once the reader is disposed.
                if(fl != null)
                    fl.Dispose();
            }
        }

        /// <summary>
        /// Сохраняет файл локализации 
        /// </summary>
        static string save()
        {
            // Produces text in the layout load reads back: an XML declaration, a <lang> root with
            // an empty code attribute, and one element per public field, named after the field and
            // holding its value from current.
            Type type = typeof(Lang);

            var document = new StringBuilder();

            document.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8"" ?>");
            document.AppendLine(@"<lang code="""">");

            // GetFields() without binding flags returns the public fields. GetValue(current) reads
            // instance fields from current, so current must already be loaded, because reading an
            // instance field with a null target throws.
            foreach (FieldInfo fi in type.GetFields())
                document.AppendLine(string.Format(@"<{0}>{1}</{0}>", fi.Name, fi.GetValue(current)));

            document.AppendLine(@"</lang>");

            return document.ToString();
        }
    }
}
