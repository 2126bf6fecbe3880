/*
 * Gathers the command strings for the API requests as named constants, so callers use a name
 * instead of repeating a literal.
 */
using Eldenix.Utils;

namespace Eldenix
{
  public class ApiCmd
  {
    /// <summary>
    /// Values mix hyphens, underscores and bare words, and several differ from their constant names
    /// (AUTHORIZE is "auth", DURATIONS is "get_longs"), so each must be copied exactly.
    /// </summary>
    public const string ACTIVATE_COUPON = "activate-coupon";
    public const string ADD_SUBSCRIBE = "add_subscribe";
    public const string AUTHORIZE = "auth";
    public const string AUTHDATA = "get_auth_data";
    public const string CAPTCHA = "captcha";
    public const string CHANGE_PASSWORD = "changepass";
    public const string CHAT_STATE = "support-status";
    public const string CHAT_READ = "chatread";
    public const string CHAT_WRITE = "chatwrite";
    public const string CHECK_USERNAME = "checklogin";
    public const string DEPOSIT = "get_deposit";
    public const string DURATIONS = "get_longs";
    public const string FREE_HOUR = "get_hour";
    public const string INSTRUCTIONS = "instructions";
    public const string IP = "ip";
    public const string LIMITS = "get_limits";
    public const string PAYSYSTEMS = "pay-methods";
    public const string REGISTER = "register";
    public const string SERVER_LOAD = "serversload";
    public const string SMS = "get-sms-gateways";
    public const string SUBSCRIBES = "subscribes";
    public const string VERSION = "version";
  }
}
