/*
 * Runs the client's sign-in state. authorize uses the stored settings to decide whether the user
 * counts as signed in. If not, it either asks the server for credentials tied to the registry
 * partner value or shows a login page. Server replies come back through the on... callbacks, which
 * store credentials and finish sign-in through authorized. isAuthorized is the shared state:
 * authorized sets it and raises the static Authorized event, while unauthorized clears it, closes
 * windows and raises Unauthorized. Registration and captcha calls keep their pending data in
 * fields until the matching reply arrives.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Eldenix.api;
using Eldenix.auth.views;
using Eldenix.log.views;
using Eldenix.main;
using Eldenix.settings;
using Eldenix.utils;
using Eldenix.updates;
using Microsoft.Win32;

using Newtonsoft.Json;

namespace Eldenix.auth {
    public class AuthManager : IAuthManager {
        /// <summary>
        /// Numeric error ids. onUsernameNotAvailable and onRegisterFailed pass such an int straight
        /// on to their handlers.
        /// </summary>
        public const Int32 NO_ERROR = 0;
        public const Int32 ERROR_FIELDS_ARE_EMPTY = 1;
        public const Int32 ERROR_USERNAME_IS_NOT_CORRECT = 2;
        public const Int32 ERROR_AUTHORIZATION_FAILED = 3;
        public const Int32 ERROR_USERNAME_ALREADY_USED = 4;
        public const Int32 ERROR_PASSWORDS_MISSMATCH = 5;
        public const Int32 ERROR_CAPTCHA_CODE_INCORRECT = 6;
        public const Int32 ERROR_CAPTCHA_SESSION_HAS_EXPIRED = 7;
        public const Int32 ERROR_USERNAME_EMAIL_NOT_SUPPORTED = 8;

        /// <summary>
        /// These two are static, unlike the events below, so windows can subscribe without a
        /// reference to the manager, as AuthorizationWindow does. Subscribers must unsubscribe, or
        /// the event keeps them alive.
        /// </summary>
        public static event VoidHandler Unauthorized;
        public static event VoidHandler Authorized;
        public event VoidHandler AuthorizationFailed;
        public event VoidHandler CaptchaLoaded;
        public event VoidHandler CaptchaLoadFailed;
        public event VoidHandler UsernameAvailable;
        public event ErrorHandler UsernameNotAvailable;
        public event ErrorHandler RegisterFailed;

        private bool isAuthorized;
        public bool IsAuthorized {
            get { return isAuthorized; }
        }

        private string checkingUsername;
        private BitmapImage captcha;

        private string captchaSession;
        private string registeringUsername;
        private string registeringPassword;

        public BitmapImage getCaptcha() {
            return captcha;
        }

        public AuthManager() {
            // Each time the network comes back while the user is not signed in, credentials are
            // requested again using the partner code.
            NetworkState.NetworkStateChanged += delegate () {
                if (NetworkState.IsNetworkAvailable && !isAuthorized) {
                    App.getApi.rAuthData(getReferalCode());
                }
            };
        }

        public void authorize() {
            // Empty credentials, or the literal value guest in either field, count as having no
            // account. For example, username "guest" with any password takes this branch.
            if (String.IsNullOrEmpty(Settings.username) ||
                String.IsNullOrEmpty(Settings.password) ||
                (Settings.username == "guest") ||
                (Settings.password == "guest")) {
                
                isAuthorized = false;
                string partner = this.getReferalCode();
                // The partner value "panel" skips the server request and shows the login page
                // directly. Any other value asks for credentials and shows the start page.
                if (partner == "panel") {
                    AuthorizationWindow.openLoginPage();
                    return;
                }
                App.getApi.rAuthData(partner);
                AuthorizationWindow.openStartPage();
                return;
            }
            
            // Stored credentials are accepted here without any call to the server.
            authorized();
        }

        public void authorize(string _username, string _password) {
            // Only sends the request; the outcome arrives later through a callback such as
            // onAuthorize or onAuthorizeFailed.
            App.getApi.rAuthorize(_username, _password);
        }

        private void authorized() {
            isAuthorized = true;

            if (Settings.showMainOnStart) {
                MainWindow.openSingleInstance();
            }

            if (Authorized != null) {
                Authorized();
            }
        }

        private void unauthorized() {
            isAuthorized = false;

            // isAuthorized is already false at this point, so an open AuthorizationWindow that is
            // closed here calls App.close from its OnClosed.
            foreach (Window window in Application.Current.Windows) {
                if (!(window is LogWindow)) {
                    window.Close();
                }
            }

            if (Unauthorized != null) {
                Unauthorized();
            }
        }
        
        /// <summary>
        /// Reads the Partner value from the program's key under HKLM\Software. A missing key or
        /// value makes the call chain throw a NullReferenceException, which is caught, and the
        /// result is then the empty string.
        /// </summary>
        private string getReferalCode() {
            try {
                using (RegistryKey eldenix = Registry.LocalMachine.OpenSubKey("Software\\Eldenix")) {
                    return eldenix.GetValue("Partner").ToString();
                }
            } catch (Exception) {
            }

            return string.Empty;
        }

        public void logout() {
            // Does nothing when not signed in, so repeated OnUnauthorized calls only open the
            // login page once.
            if (isAuthorized) {
                unauthorized();
                AuthorizationWindow.openLoginPage();
            }
        }

        public void checkIfUsernameAvailable(string _username) {
            checkingUsername = _username;
            App.getApi.rCheckIfUsernameAvailable(_username);
        }

        public void updateCaptcha() {
            // Because the session is cleared first, a register call made before the new captcha
            // arrives sends a null session.
            captchaSession = null;
            captcha = null;
            App.getApi.rCaptcha();
        }

        public void register(string _username, string _password, string _captchaCode) {
            // Held until onRegister, which saves them to Settings only once the server has
            // accepted the registration.
            registeringUsername = _username;
            registeringPassword = _password;
            App.getApi.rRegister(_username, _password, _captchaCode, captchaSession);
        }

        public void showRegisterWindow() {
            // Only acts when signed in: it signs out first, then shows the register page.
            if (isAuthorized) {
                unauthorized();
                AuthorizationWindow.openRegisterPage();
            }
        }

        #region INetworkUser

        public void OnUnauthorized() {
            logout();
        }

        #endregion

        #region IApiClient

        public void onAuthorize() {
            authorized();
        }

        public void onAuthorizeFailed() {
            if (AuthorizationFailed != null) {
                AuthorizationFailed();
            }
        }

        public void onAuthData(string _username, string _password, string _paymentCode) {
            // Replies that arrive after sign-in has already happened are ignored, so they cannot
            // overwrite saved credentials.
            if (!isAuthorized) {
                Settings.username = _username;
                Settings.password = _password;
                Settings.paycode = _paymentCode;
                Settings.save();
                
                authorized();
            }
        }

        public void onAuthDataFailed() {
            AuthorizationWindow.openLoginPage();
        }

        public void onCaptcha(string _base64CaptchaImage, string _captchaSession) {
            captcha = Base64.base64ToImageIgnoreErrors(_base64CaptchaImage);
            
            // A null result from decoding is treated as a failed captcha load.
            if (captcha == null) {
                if (CaptchaLoadFailed != null) {
                    CaptchaLoadFailed();
                }
            } else {
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it.
                captcha.Freeze();
                // The session is stored only alongside a valid image, so register never sends a
                // session whose image failed to load.
                captchaSession = _captchaSession;
                if (CaptchaLoaded != null) {
                    CaptchaLoaded();
                }
            }
        }

        public void onCaptchaFailed() {
            if (CaptchaLoadFailed != null) {
                CaptchaLoadFailed();
            }
        }

        public void onUsernameAvailable() {
            if (UsernameAvailable != null) {
                UsernameAvailable();
            }
        }

        public void onUsernameNotAvailable(int _errorId) {
            if (UsernameNotAvailable != null) {
                UsernameNotAvailable(_errorId);
            }
        }

        public void onRegister() {
            Settings.username = registeringUsername;
            Settings.password = registeringPassword;
            Settings.save();

            // Cleared so the password does not stay in this object after it has been saved.
            registeringUsername = null;
            registeringPassword = null;

            authorized();
        }

        public void onRegisterFailed(int _errorId) {
            if (RegisterFailed != null) {
                RegisterFailed(_errorId);
            }
        }

        #endregion
    }
}
