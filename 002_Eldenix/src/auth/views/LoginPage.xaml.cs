/*
 * Login page: it checks the e-mail and password locally, then passes them to the shared auth
 * manager and listens for that manager's failure event between OnOpened and OnClosed. The error on
 * screen is kept as an id in errorId (0 none, 1 empty fields, 2 bad e-mail, 3 login rejected);
 * showError sets the id and its localized text, hideError clears it, and OnLocalized redraws it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eldenix.utils;
using Eldenix.views;

namespace Eldenix.auth.views
{
    public partial class LoginPage : BasePage
    {
        /// <summary>
        /// Read by OnLocalized to redraw the message, and by the password handler so that it clears
        /// only error 1.
        /// </summary>
        private int errorId;

        public LoginPage(BasePageHostWindow _parentWindow)
            : base(_parentWindow)
        {
            InitializeComponent();
        }

        public override void OnOpened()
        {
            App.getAuthManager.AuthorizationFailed += AuthManager_AuthorizationFailed;
            hideError();
        }

        public override void OnClosed()
        {
            App.getAuthManager.AuthorizationFailed -= AuthManager_AuthorizationFailed;
        }

        public override string getTitle()
        {
            return Lang.current.log_in;
        }

        public override string getBlockReason()
        {
            return Lang.current.authorization_in_progress;
        }

        /// <summary>
        /// A rejected login shows error 3, and showError also unblocks the host that tryToLogin
        /// blocked.
        /// </summary>
        void AuthManager_AuthorizationFailed()
        {
            showError(AuthManager.ERROR_AUTHORIZATION_FAILED);
        }

        private void txtUsername_LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty input is left alone; non-empty text that fails the e-mail pattern shows error
            // 2, and a valid address clears any error on screen.
            if(!string.IsNullOrEmpty(txtUsername.Text.Trim()))
            {
                if(!Regexes.EMAIL.IsMatch(txtUsername.Text.Trim()))
                {
                    showError(AuthManager.ERROR_USERNAME_IS_NOT_CORRECT);
                    return;
                }

                hideError();
            }
        }

        private void txtUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            hideError();
        }

        private void txtUsername_GotFocus(object sender, RoutedEventArgs e)
        {
            txtUsername.SelectAll();
        }

        private void pwdPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            pwdPassword.SelectAll();
        }

        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Typing a password clears only the empty-fields error; a bad e-mail or rejected-login
            // message stays.
            if(errorId == AuthManager.ERROR_FIELDS_ARE_EMPTY)
            {
                hideError();
            }
        }

        private void textForgotPassword_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Urls.openUrlIgnoringErrors("https://www.vpn-service.example/index/recover/");
        }

        private void buttonRegister_Click(object sender, RoutedEventArgs e)
        {
            switchPage(new RegisterPage(hostWindow));
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            tryToLogin();
        }

        protected override void OnLocalized()
        {
            // Redraws the error on screen in the new language.
            if(errorId != AuthManager.NO_ERROR)
            {
                showError(errorId);
            }

            textUsername.Text = Lang.current.username;
            textPassword.Text = Lang.current.password;
            textForgotPassword.Text = Lang.current.forgot_password;

            buttonRegister.Content = Lang.current.registration;
        }

        private void tryToLogin()
        {
            // Blocks first, and each failed check returns through showError, which unblocks. Once
            // authorize is called, only AuthorizationFailed unblocks the host from this page.
            block(Lang.current.authorization_in_progress);

            string email = txtUsername.Text.Trim();
            // Both values are trimmed, so a password of spaces only counts as empty and shows
            // error 1.
            string password = pwdPassword.Password.Trim();

            if(string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                showError(AuthManager.ERROR_FIELDS_ARE_EMPTY);
                return;
            }

            if(!Regexes.EMAIL.IsMatch(email))
            {
                showError(AuthManager.ERROR_USERNAME_IS_NOT_CORRECT);
                return;
            }

            App.getAuthManager.authorize(email, password);
        }

        private void showError(int _errorId)
        {
            unblock();

            errorId = _errorId;

            textErrorMessage.Visibility = Visibility.Visible;

            switch(_errorId)
            {
                case AuthManager.ERROR_FIELDS_ARE_EMPTY:
                    textErrorMessage.Text = Lang.current.all_fields_should_be_filled_in;
                    break;

                case AuthManager.ERROR_USERNAME_IS_NOT_CORRECT:
                    textErrorMessage.Text = Lang.current.wrong_username;
                    break;

                case AuthManager.ERROR_AUTHORIZATION_FAILED:
                    textErrorMessage.Text = Lang.current.authorization_failed;
                    break;

                default:
                    // An id without a message falls back to showing the raw id, e.g. 'NOT
                    // SPECIFIED 9'.
                    textErrorMessage.Text = "NOT SPECIFIED " + _errorId;
                    break;
            }
        }

        private void hideError()
        {
            errorId = AuthManager.NO_ERROR;

            // Hidden rather than Collapsed, so the message keeps its space in the layout.
            textErrorMessage.Visibility = Visibility.Hidden;
        }
    }
}
