/*
 * Lists the callbacks the sign-in flow receives. They cover authorizing, fetching account data,
 * loading a captcha as a base64 image with its session, checking whether a username is free, and
 * registering; the username and register failures carry an int error id.
 */
using Eldenix.api;

namespace Eldenix.auth
{
    public interface IAuthManager
    {
        void onAuthorize();

        void onAuthorizeFailed();

        void onAuthData(string _username, string _password, string _paymentCode);

        void onAuthDataFailed();

        void onCaptcha(string _base64CaptchaImage, string _captchaSession);

        void onCaptchaFailed();

        void onUsernameAvailable();

        void onUsernameNotAvailable(int _errorId);

        void onRegister();

        void onRegisterFailed(int _errorId);
    }
}
