/*
 * Holds every user-visible string for one interface language, loaded from an XML resource into the
 * static current instance. The static constructor calls load once, so current is filled before any
 * field is read. load picks a code from its argument, then from Settings.lang, then from the
 * system culture, and deserializes the matching embedded resource. It stores the resource's own
 * code back into Settings.lang and raises LanguageChanged so listeners can refresh their text.
 * save does the reverse, writing the current values out as XML text.
 */
using Eldenix.Properties;
using Eldenix.settings;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace Eldenix.utils
{
	/// <summary>
	/// The resource text must have &lt;lang&gt; as its root element. XmlSerializer maps each public
	/// instance field to a child element with the same name.
	/// </summary>
	[XmlRoot("lang")]
	public sealed class Lang
	{
		/// <summary>
		/// These codes are the values load switches on. Chinese uses "ch" here; load also accepts
		/// the ISO code "zh" for it.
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
		/// The instance that all other code reads text from. It is replaced as a whole on every
		/// load, so anyone holding an old reference keeps the old language.
		/// </summary>
		public static Lang current;

		/// <summary>
		/// Read from the code attribute of the root element. After load it is written to
		/// Settings.lang, so it decides which language the next start picks.
		/// </summary>
		[XmlAttribute("code")]
		public string lang_code = string.Empty;

		/// <summary>
		/// Each initializer is the English text that remains when the loaded resource has no
		/// element with this field's name.
		/// </summary>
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

		public string loading = "Loading…";

		public string payment = "Payment";

		public string refresh = "Refresh";

		public string remove = "Remove";

		public string settings = "Settings";

		public string technical_support = "Technical support";

		public string waiting_for_internet_connection = "Waiting for connection to the Internet";

		public string add = "Add";

		public string about = "About";

		/// <summary>
		/// {0} is a placeholder filled with string.Format by the caller.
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

		/// <summary>
		/// {0} receives a period of time as formatted text.
		/// </summary>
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

		public string sort_by_name = "By name";

		public string sort_by_priority = "By priority";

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

		/// <summary>
		/// {0} is the command name in this prompt and in the next one.
		/// </summary>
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

		public string restore_defaults = "Restore defaults";

		public string warning = "Warning";

		public string warning_default_settings = "Do you really want to load default settings?";

		public string in_port = "In port";

		public string out_port = "Out port";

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

		public string close = "Close";

		public string updating_eldenix = "Updating Eldenix";

		public string check_for_updates = "Check for updates";

		public string checking_for_updates = "Checking for updates…";

		public string latest_version_is_istalled = "The latest version of Eldenix is installed";

		public string new_version_is_available = "New version of Eldenix is available!";

		/// <summary>
		/// {0} is the version that is available and {1} the version that is installed.
		/// </summary>
		public string would_you_like_to_update = "Eldenix {0} is available. You have version {1} installed. Would you like to update your version now?";

		public string release_notes = "Release notes";

		public string skip_this_version = "Skip this version";

		public string remind_me_later = "Remind me later";

		public string update = "Update";

		/// <summary>
		/// {0} names what is being downloaded.
		/// </summary>
		public string downloading_something = "Downloading {0}…";

		public string unlink_account = "Unlink accounts";

		public string link_accounts_summary = "You can use one Eldenix account on several devices";

		public string link_account_success = "Account linked successfully";

		public string link_account_failed_no_such_code = "Failed to link account. Link code is wrong";

		public string link_account_failed_wrong_account = "Failed to link account. You can't link with such parent account";

		public string unlink_account_success = "Account unlinked successfully";

		public string unlink_account_no_master_delete = "Failed to unlink account. You can't unlink master account";

		public string new_port_forwarding = "New port forwarding";

		public string new_port_forwarding_success = "Port forwarding created successfully";

		public string new_port_forwarding_failed = "Failed to create port forwarding";

		public string remove_port_forwarding = "Remove port forwarding";

		public string remove_port_forwarding_success = "Port forwarding removed successfully";

		public string remove_port_forwarding_failed = "Failed to remove port forwarding";

		public string edit_port_forwarding = "Edit port forwarding";

		public string edit_port_forwarding_success = "Port forwarding edited successfully";

		public string edit_port_forwarding_failed = "Failed to edit port forwarding";

		/// <summary>
		/// {0} identifies the port forwarding that will be removed.
		/// </summary>
		public string remove_port_forwarding_warning = "Remove port forwarding {0}?";

		public string specify_out_port = "Specify output port ranging from 1 to 65535";

		public string port_out_of_range = "Port out of range";

		public string email_must_be_filled = "Email must be filled";

		public string email_is_not_valid = "Email is not valid";

		public string message_is_too_short = "Message is too short. To help you, we need more details";

		public string failed_to_send_ticket = "Failed to send ticket";

		public string yes = "Yes";

		public string no = "No";

		public string click_to_see_connection_details = "Click to see connection details";

		public string connection_details = "Connection details";

		public string statistics = "Statistics";

		public string connection_log = "Connection log";

		public string received = "Received";

		public string sent = "Sent";

		public string rate = "Rate";

		public string max_rate = "Max rate";

		public string connection_start_date = "Connection start date";

		public string duration = "Duration";

		public string server_ip = "Server IP";

		public string forwarded_ports = "Forwarded ports";

		public string auto_scroll = "Auto scroll";

		public string clear = "Clear";

		public string p2p_not_allowed_for_this_country = "P2P protocols (BitTorrent, eDonkey and other) is not allowed for this country, because of government restrictions. If you try to use P2P with VPN your connection may be closed during P2P download process";

		/// <summary>
		/// Raised at the end of every load after current has been replaced. During the first load
		/// from the static constructor no handler can be attached yet.
		/// </summary>
		public static event LanguageChangedHandler LanguageChanged;

		/// <summary>
		/// Loads the language from settings or the system culture as soon as the type is first
		/// used. Settings.lang must therefore be readable by then.
		/// </summary>
		static Lang()
		{
			Lang.load(null);
		}

		/// <summary>
		/// Only XmlSerializer and the class itself create instances, so current is the only
		/// instance other code sees.
		/// </summary>
		private Lang()
		{
		}

		/// <summary>
		/// A null or empty argument means the saved setting or the system culture is used. An
		/// unknown code falls back to English.
		/// </summary>
		public static void load(string _languageCode = null)
		{
			string lang;
			if (string.IsNullOrEmpty(_languageCode))
			{
				// Example: with Settings.lang empty and a system culture of de-DE,
				// TwoLetterISOLanguageName gives "de", and the German resource is loaded.
				_languageCode = (!string.IsNullOrEmpty(Settings.lang) ? Settings.lang : CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
			}
			if (_languageCode != null)
			{
				switch (_languageCode)
				{
					case AR:
					{
						lang = Resources.lang_ar;
						break;
					}
					case CH:
					// A Chinese system culture reports "zh", which this case maps to the same
					// resource as "ch".
					case "zh":
					{
						lang = Resources.lang_ch;
						break;
					}
					case DE:
					{
						lang = Resources.lang_de;
						break;
					}
					case ES:
					{
						lang = Resources.lang_es;
						break;
					}
					case FR:
					{
						lang = Resources.lang_fr;
						break;
					}
					case HI:
					{
						lang = Resources.lang_hi;
						break;
					}
					case IT:
					{
						lang = Resources.lang_it;
						break;
					}
					case JA:
					{
						lang = Resources.lang_ja;
						break;
					}
					case KO:
					{
						lang = Resources.lang_ko;
						break;
					}
					case PT:
					{
						lang = Resources.lang_pt;
						break;
					}
					case RU:
					{
						lang = Resources.lang_ru;
						break;
					}
					case TR:
					{
						lang = Resources.lang_tr;
						break;
					}
					// Any unmatched code, including "en" itself, loads the English resource.
					default:
					{
						lang = Resources.lang_en;
						break;
					}
				}
			}
			else
			{
				lang = Resources.lang_en;
			}
			using (StringReader stringReader = new StringReader(lang))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(Lang));
				// Deserialization creates a new Lang, runs the field initializers, then overwrites
				// the fields that have elements in the resource. A malformed resource makes
				// Deserialize throw out of load, or out of the static constructor on first use.
				Lang.current = (Lang)xmlSerializer.Deserialize(stringReader);
				// The code written back comes from the resource, not from the argument. For
				// example, "zh" is stored as whatever code the Chinese resource declares.
				Settings.lang = Lang.current.lang_code;
				if (Lang.LanguageChanged != null)
				{
					Lang.LanguageChanged();
				}
			}
		}

		/// <summary>
		/// Builds XML text in the resource layout from the values in current, with an empty code
		/// attribute. Each value is inserted with string.Format as it stands.
		/// </summary>
		private static string save()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
			stringBuilder.AppendLine("<lang code=\"\">");
			// GetFields with no flags returns all public fields, static and constant ones
			// included, and each one becomes an element named after the field.
			FieldInfo[] fields = typeof(Lang).GetFields();
			for (int i = 0; i < fields.Length; i++)
			{
				FieldInfo fieldInfo = fields[i];
				stringBuilder.AppendLine(string.Format("<{0}>{1}</{0}>", fieldInfo.Name, fieldInfo.GetValue(Lang.current)));
			}
			stringBuilder.AppendLine("</lang>");
			return stringBuilder.ToString();
		}
	}
}
