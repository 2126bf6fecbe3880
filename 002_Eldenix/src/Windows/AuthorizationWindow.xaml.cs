/*
 * Runs a modal dialog that switches between a login panel and a registration panel, checks input
 * locally, and sends static Rpc requests whose replies come back as static events. Each request
 * first calls block, which hides the form behind a message. A reply handler then either saves Pref
 * and closes with DialogResult true, or goes through showErr, which always unblocks and records
 * lastErr so that later edits clear only the matching message. Registration has two steps: the
 * username is first checked for availability through checkingUsername and checkedUsername, and
 * only a confirmed name is sent together with the captcha answer and capthaSession. Connectivity
 * changes also block and unblock the form.
 */
using System.Text.RegularExpressions;
using System.Windows;
using Eldenix.Utils;
using Eldenix.Preferences;
using System.ComponentModel;

namespace Eldenix.Windows
{
    public partial class AuthorizationWindow : BaseWindow
    {
        private static Regex EMAIL = new Regex(@"^(([^<>()[\]\\.,;:\s@\""]+(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])|(([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,}))$");
        /// <summary>
        /// Opened by the forgot-password link through the shell's default handler.
        /// </summary>
        private const string RECOVER_PASSWORD_URL = "https://www.vpnservice.example/index/recover/";

        #region [ PROPERTIES ]

        public const int LOGIN_STATE = 0;
        public const int REGISTRATION_STATE = 1;

        /// <summary>
        /// These client-side codes go through the same showErr switch and lastErr as the numeric
        /// codes that arrive from api_eError.
        /// </summary>
        public const int ERR_FIELDS_NOT_FIELD = 200;
        public const int ERR_PASS_MISSMATCH = 201;

        /// <summary>
        /// Holds LOGIN_STATE or REGISTRATION_STATE, as set by setState, and decides what btn_ok
        /// does.
        /// </summary>
        private int state;
        /// <summary>
        /// Set when OK is pressed before the name is confirmed free, so that api_eCheckUsername can
        /// resume tryToRegister once the check returns.
        /// </summary>
        private bool needToRegister = false;
        /// <summary>
        /// The name last sent to rCheckUsername. checkUsername uses it to skip repeat requests for
        /// the same text.
        /// </summary>
        private string checkingUsername = string.Empty;
        /// <summary>
        /// The name the server confirmed free. Error codes 8 and 9 reset it to empty.
        /// </summary>
        private string checkedUsername = string.Empty;
        /// <summary>
        /// The code last shown by showErr. Text-change handlers use it to hide only errors that the
        /// edit can resolve.
        /// </summary>
        private int lastErr = 0;
        /// <summary>
        /// Comes from the last eCaptcha reply and is sent with the typed code in rRegister.
        /// </summary>
        private string capthaSession;

        #endregion

        #region [ CONSTRUCTOR ]

        public AuthorizationWindow(int _state)
        {
            InitializeComponent();

            // The Rpc and watcher events are static, so they keep this window reachable until
            // OnClosing detaches the handlers.
            Eldenix.RPC.Rpc.eError += new Eldenix.RPC.RpcErrorHandler(api_eError);
            Eldenix.RPC.Rpc.eAuthorize += new Eldenix.RPC.RpcAuthorizeHandler(api_eAuthorize);
            Eldenix.RPC.Rpc.eCaptcha += new Eldenix.RPC.RpcCaptchaHandler(api_eCaptcha);
            Eldenix.RPC.Rpc.eCheckUsername += new Eldenix.RPC.RpcCheckUsernameHandler(api_eCheckUsername);
            Eldenix.RPC.Rpc.eRegister += new Eldenix.RPC.RpcRegisterHandler(api_eRegister);
            InternetStateWatcher.InternetStateChanged += new InternetStateChangedHandler(InternetStateWatcher_InternetStateChanged);
            
            // setState runs first and clears the fields. The connectivity call after it may then
            // block the form straight away if there is no connection.
            this.setState(_state);
            this.InternetStateWatcher_InternetStateChanged();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            Eldenix.RPC.Rpc.eError -= new Eldenix.RPC.RpcErrorHandler(api_eError);
            Eldenix.RPC.Rpc.eAuthorize -= new Eldenix.RPC.RpcAuthorizeHandler(api_eAuthorize);
            Eldenix.RPC.Rpc.eCaptcha -= new Eldenix.RPC.RpcCaptchaHandler(api_eCaptcha);
            Eldenix.RPC.Rpc.eCheckUsername -= new Eldenix.RPC.RpcCheckUsernameHandler(api_eCheckUsername);
            Eldenix.RPC.Rpc.eRegister -= new Eldenix.RPC.RpcRegisterHandler(api_eRegister);
            InternetStateWatcher.InternetStateChanged -= new InternetStateChangedHandler(InternetStateWatcher_InternetStateChanged);

            // DialogResult is a nullable bool, so only an explicit false clears the credentials. A
            // null result leaves them in Pref.
            if (this.DialogResult == false)
            {
                Pref.username = string.Empty;
                Pref.password = string.Empty;
            }
        }

        #endregion

        #region [ PUBLIC ACTIONS ]

        // cancel and back
        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            this.setState(LOGIN_STATE);
        }

        // ok, login, register
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (this.state == LOGIN_STATE)
            {
                this.tryToLogin();
                return;
            }

            if (this.state == REGISTRATION_STATE)
            {
                this.tryToRegister();
                return;
            }
        }

        // select text in text inputs on recieving focus
        private void select_GotFocus(object sender, RoutedEventArgs e)
        {
            // TextBox and PasswordBox share no SelectAll base, so each type is tested separately.
            if (sender is System.Windows.Controls.TextBox)
            {
                (sender as System.Windows.Controls.TextBox).SelectAll();
                return;
            }

            if (sender is System.Windows.Controls.PasswordBox)
            {
                (sender as System.Windows.Controls.PasswordBox).SelectAll();
            }
        }

        // password recover link
        private void auth_text_forgot_pass_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Any failure to open the page is swallowed and nothing is shown.
                System.Diagnostics.Process.Start(RECOVER_PASSWORD_URL);
            }
            catch { }
        }

        // open registration
        private void btn_register_Click(object sender, RoutedEventArgs e)
        {
            this.setState(REGISTRATION_STATE);
        }

        // check email
        private void auth_txt_username_LostFocus(object sender, RoutedEventArgs e)
        {
            if (auth_txt_username.Text.Trim() == string.Empty)
            {
                return;
            }

            // The login panel checks the format only. There is no server availability check here.
            if (!EMAIL.IsMatch(auth_txt_username.Text.Trim()))
            {
                showErr(9);
                return;
            }

            // A valid address hides whatever error is showing, not only code 9.
            this.text_error.Visibility = Visibility.Collapsed;
        }

        // hide incorrect field error
        private void auth_txt_username_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Hides only the empty-fields error and code 101, which showErr shows as authorization
            // failed. Other messages stay until replaced.
            if (this.text_error.Visibility == Visibility.Visible && (this.lastErr == ERR_FIELDS_NOT_FIELD || this.lastErr == 101))
            {
                this.text_error.Visibility = Visibility.Collapsed;
            }
        }

        // hide incorrect field error
        private void auth_pwd_pass_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.text_error.Visibility == Visibility.Visible && (this.lastErr == ERR_FIELDS_NOT_FIELD || this.lastErr == 101))
            {
                this.text_error.Visibility = Visibility.Collapsed;
            }
        }

        // check email
        private void reg_txt_username_LostFocus(object sender, RoutedEventArgs e)
        {
            if (reg_txt_username.Text.Trim() == string.Empty)
            {
                return;
            }

            if (!EMAIL.IsMatch(reg_txt_username.Text.Trim()))
            {
                this.showErr(9);
                return;
            }

            // A well-formed address starts the availability check as soon as the field loses
            // focus. A name already sent is not sent again.
            this.checkUsername();
        }

        // hide user incorrect or registered checks
        private void reg_txt_username_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Only codes 9 and 8 (wrong username, user exists) are cleared by editing the
            // registration name.
            if (this.text_error.Visibility == Visibility.Visible && (this.lastErr == 9 || this.lastErr == 8))
            {
                this.text_error.Visibility = Visibility.Collapsed;
            }
        }

        // refresh captcha
        private void reg_img_captcha_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.refreshCaptcha();
        }

        #endregion

        #region [ API EVENTS ]

        private void api_eError(int _value)
        {
            switch (_value)
            {
                case 8:
                case 9:
                    // Clearing the confirmed name means tryToRegister will not send this name to
                    // rRegister.
                    this.checkedUsername = string.Empty;
                    this.needToRegister = false;
                    this.reg_prg_username.Visibility = Visibility.Collapsed;
                    break;

                case 100:
                case 102:
                    // A server error leaves the name unchecked, so the next check sends it again.
                    this.checkingUsername = string.Empty;
                    this.needToRegister = false;
                    this.reg_prg_username.Visibility = Visibility.Collapsed;
                    break;

                case 19:
                case 20:
                case 21:
                    // For codes 19–21 the typed code is cleared and a new captcha with a new
                    // session is requested.
                    this.reg_txt_captcha.Text = "";
                    this.refreshCaptcha();
                    this.unblock();
                    break;

                case 101:
                    break;
            }

            // Every code reaches showErr. Unmapped ones are shown as "NOT SPECIFIED" followed by
            // the number.
            this.showErr(_value);
        }

        private void api_eCheckUsername()
        {
            this.checkedUsername = this.checkingUsername;
            this.reg_prg_username.Visibility = Visibility.Collapsed;

            if (this.needToRegister)
            {
                this.needToRegister = false;
                // needToRegister is reset before the call, and the spinner hidden, so that the
                // resumed attempt can check a name that was changed meanwhile.
                this.tryToRegister();
            }
        }

        private void api_eAuthorize()
        {
            // tryToLogin already stored the username and password in Pref, so this persists them.
            // Setting DialogResult closes a dialog opened with ShowDialog.
            Pref.save();
            this.DialogResult = true;
        }

        private void api_eCaptcha(string _img, string _session)
        {
            this.capthaSession = _session;
            // The image arrives as Base64 text. Showing it also hides the spinner that
            // refreshCaptcha turned on.
            this.reg_img_captcha.Source = Base64.base64ToImage(_img);
            this.reg_img_captcha.Visibility = Visibility.Visible;
            this.reg_prg_captcha.Visibility = Visibility.Hidden;
        }

        private void api_eRegister()
        {
            // Stored trimmed, matching what tryToRegister validated and sent.
            Pref.username = reg_txt_username.Text.Trim();
            Pref.password = reg_pwd_pass.Password.Trim();
            Pref.save();
            this.DialogResult = true;
        }

        #endregion

        #region [ PRIVATE ACTIONS ]

        protected override void Localize()
        {
            // Uses the same title rule as setState, so a language change keeps the title matching
            // the current panel.
            this.Title = this.state == LOGIN_STATE ? Lang.current.log_in : Lang.current.registration;
            this.auth_text_pass.Text = Lang.current.password;
            this.auth_text_forgot_pass.Text = Lang.current.forgot_password;
            this.reg_text_pass.Text = Lang.current.password;
            this.reg_text_pass2.Text = Lang.current.confirm_password;
            this.reg_text_captcha.Text = Lang.current.enter_code;
            this.reg_img_captcha.ToolTip = Lang.current.click_to_refresh_captcha_image;
            this.btn_register.Content = Lang.current.registration;
            this.btn_back.Content = Lang.current.back;
        }

        // display state
        private void setState(int _state)
        {
            // Any value other than LOGIN_STATE shows the registration controls, but only
            // REGISTRATION_STATE resets the registration fields and fetches a captcha.
            this.state = _state;
            this.Title = this.state == LOGIN_STATE ? Lang.current.log_in : Lang.current.registration;
            this.text_error.Visibility = Visibility.Collapsed;
            this.grd_login.Visibility = this.state == LOGIN_STATE ? Visibility.Visible : Visibility.Collapsed;
            this.grd_reg.Visibility = this.state == LOGIN_STATE ? Visibility.Collapsed : Visibility.Visible;
            this.btn_register.Visibility = this.state == LOGIN_STATE ? Visibility.Visible : Visibility.Collapsed;
            this.btn_back.Visibility = this.state == LOGIN_STATE ? Visibility.Collapsed : Visibility.Visible;

            if (this.state == LOGIN_STATE)
            {
                // Switching back to login always clears both login fields and any error.
                this.auth_txt_username.Focus();
                this.auth_txt_username.Text = string.Empty;
                this.auth_pwd_pass.Password = string.Empty;
                return;
            }

            if (this.state == REGISTRATION_STATE)
            {
                this.reg_prg_username.Visibility = Visibility.Collapsed;
                // Each time registration opens, a new captcha and session are requested and the
                // old inputs are wiped.
                this.refreshCaptcha();
                
                this.reg_txt_username.Text = string.Empty;
                this.reg_pwd_pass.Password = string.Empty;
                this.reg_pwd_pass2.Password = string.Empty;
                this.reg_txt_captcha.Text = string.Empty;
            }
        }

        private void InternetStateWatcher_InternetStateChanged()
        {
            // Also called from the constructor, so the form starts blocked when the watcher
            // reports no connection.
            if (InternetStateWatcher.IsInternetAvailable)
            {
                this.unblock();
                return;
            }

            this.block(Lang.current.waiting_for_internet_connection);
        }

        private void block(string _msg)
        {
            this.btn_ok.IsEnabled = false;
            this.btn_register.IsEnabled = false;
            this.btn_back.IsEnabled = false;

            this.txt_blocker.Text = _msg;
            this.grd_blocker.Visibility = System.Windows.Visibility.Visible;

            // Hidden keeps the content's layout space, so the window does not resize while
            // blocked.
            this.grd_content.Visibility = System.Windows.Visibility.Hidden;
            this.grd_content.IsEnabled = false;
        }

        private void unblock()
        {
            this.btn_ok.IsEnabled = true;
            this.btn_register.IsEnabled = true;
            this.btn_back.IsEnabled = true;

            this.grd_blocker.Visibility = System.Windows.Visibility.Collapsed;

            this.grd_content.Visibility = System.Windows.Visibility.Visible;
            this.grd_content.IsEnabled = true;
        }

        private void tryToLogin()
        {
            // The form is blocked before validation. Any failed check below goes through showErr,
            // which unblocks it again.
            this.block(Lang.current.authorization_in_progress);
            
            string username = auth_txt_username.Text.Trim();
            string pass = auth_pwd_pass.Password.Trim();

            if (username == string.Empty || pass == string.Empty)
            {
                this.showErr(ERR_FIELDS_NOT_FIELD);
                return;
            }

            if (!EMAIL.IsMatch(username))
            {
                this.showErr(9);
                return;
            }

            // Stored before the request so api_eAuthorize can save them. If the dialog then ends
            // with false, OnClosing clears them.
            Pref.username = username;
            Pref.password = pass;
            Eldenix.RPC.Rpc.rAuthorize();
        }

        private void tryToRegister()
        {
            this.block(Lang.current.registration_in_progress);

            string username = this.reg_txt_username.Text.Trim();
            string pass = this.reg_pwd_pass.Password.Trim();
            string pass2 = this.reg_pwd_pass2.Password.Trim();
            string captcha = this.reg_txt_captcha.Text.Trim();

            // checks
            if (username == string.Empty || pass == string.Empty || pass2 == string.Empty || captcha == string.Empty)
            {
                this.showErr(ERR_FIELDS_NOT_FIELD);
                return;
            }

            if (!EMAIL.IsMatch(username))
            {
                this.showErr(9);
                return;
            }

            if (pass != pass2)
            {
                this.showErr(ERR_PASS_MISSMATCH);
                return;
            }

            // Rejects, with code 8, a name that is the one last sent for checking and whose check
            // has returned (the spinner is hidden) without confirming it free, without contacting
            // the server.
            if (username == this.checkingUsername && username != this.checkedUsername && this.reg_prg_username.Visibility != Visibility.Visible)
            {
                this.showErr(8);
                return;
            }

            // Only a confirmed name is registered. The password is sent through Base64.encode with
            // the captcha answer and the session from the last captcha.
            if (username == this.checkedUsername)
            {
                this.grd_reg.IsEnabled = true;
                grd_blocker.Visibility = Visibility.Visible;
                txt_blocker.Text = Lang.current.registration_in_progress;

                Eldenix.RPC.Rpc.rRegister(username, Base64.encode(pass), captcha, this.capthaSession);
                return;
            }

            // The name has not been checked yet. Remember the intent, and api_eCheckUsername will
            // call this method again once the name is confirmed.
            this.needToRegister = true;
            this.checkUsername();
        }

        // show err message
        private void showErr(int _errCode)
        {
            // Unblocking first means every error, local or from the server, returns the form to an
            // editable state.
            this.unblock();
            this.text_error.Visibility = System.Windows.Visibility.Visible;
            this.lastErr = _errCode;
            
            switch (_errCode)
            {
                case ERR_FIELDS_NOT_FIELD:
                    this.text_error.Text = Lang.current.all_fields_should_be_filled_in;
                    break;

                case ERR_PASS_MISSMATCH:
                    this.text_error.Text = Lang.current.passwords_do_not_match;
                    break;

                case 8:
                case 21:
                    this.text_error.Text = Lang.current.user_already_exists;
                    break;

                case 9:
                    this.text_error.Text = Lang.current.wrong_username;
                    break;

                case 23:
                    this.text_error.Text = Lang.current.email_not_supported;
                    break;

                case 19:
                    this.text_error.Text = Lang.current.wrong_verification_code;
                    break;

                case 20:
                    this.text_error.Text = Lang.current.session_has_expired;
                    break;

                case 100:
                case 102:
                    this.text_error.Text = Lang.current.internal_server_error;
                    break;

                case 101:
                    this.text_error.Text = Lang.current.authorization_failed;
                    break;

                default:
                    this.text_error.Text = "NOT SPECIFIED " + _errCode;
                    break;
            }
        }

        // check remote if username is free
        private void checkUsername()
        {
            string username = this.reg_txt_username.Text.Trim();
            // Repeated focus changes with the same text send no new request, and the progress
            // spinner stays as it is. Nor is one sent while a check is out: its reply names no
            // user, so it must belong to checkingUsername.
            if (this.checkingUsername == username || this.reg_prg_username.Visibility == Visibility.Visible)
            {
                return;
            }
            
            this.checkingUsername = username;
            this.reg_prg_username.Visibility = Visibility.Visible;
            Eldenix.RPC.Rpc.rCheckUsername(this.checkingUsername);
        }

        // reload captcha
        private void refreshCaptcha()
        {
            // The old image and spinner swap back in api_eCaptcha when the new image arrives.
            this.reg_img_captcha.Visibility = Visibility.Hidden;
            this.reg_prg_captcha.Visibility = Visibility.Visible;
            this.reg_img_captcha.Source = null;
            Eldenix.RPC.Rpc.rCaptcha();
        }

        #endregion
    }
}
