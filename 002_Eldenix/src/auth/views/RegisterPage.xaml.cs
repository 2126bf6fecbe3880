/*
 * Registration page: it validates the e-mail, the matching passwords and the captcha code locally,
 * checks whether the e-mail is available when the field loses focus, and sends the form to the
 * shared auth manager. The manager's events for availability, captcha loading and registration
 * failure are subscribed only between OnOpened and OnClosed, and they drive the progress bars and
 * the error text. The error on screen is kept as an id in errorId; showError sets the id and its
 * text, hideError clears it, and OnLocalized redraws it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eldenix.utils;
using Eldenix.views;

namespace Eldenix.auth.views
{
    public partial class RegisterPage : BasePage
    {
        /// <summary>
        /// 0 when no error is shown; handlers compare this id so that each clears only the errors
        /// it relates to.
        /// </summary>
        private int errorId;
        
        public RegisterPage(BasePageHostWindow _parentWindow)
            : base(_parentWindow)
        {
            InitializeComponent();
        }

        public override void OnOpened()
        {
            App.getAuthManager.UsernameAvailable += AuthManager_UsernameAvailable;
            App.getAuthManager.UsernameNotAvailable += AuthManager_UsernameNotAvailable;
            App.getAuthManager.CaptchaLoaded += AuthManager_CaptchaLoaded;
            App.getAuthManager.CaptchaLoadFailed += AuthManager_CaptchaLoadFailed;
            App.getAuthManager.RegisterFailed += AuthManager_RegisterFailed;

            hideError();
            progressBarCheckUsername.Visibility = Visibility.Hidden;

            // Asks the manager for a new captcha, then shows whatever getCaptcha returns now: the
            // image if one is ready, otherwise the progress bar until CaptchaLoaded calls
            // updateCaptcha again.
            App.getAuthManager.updateCaptcha();
            updateCaptcha();
        }

        public override void OnClosed()
        {
            App.getAuthManager.UsernameAvailable -= AuthManager_UsernameAvailable;
            App.getAuthManager.UsernameNotAvailable -= AuthManager_UsernameNotAvailable;
            App.getAuthManager.CaptchaLoaded -= AuthManager_CaptchaLoaded;
            App.getAuthManager.CaptchaLoadFailed -= AuthManager_CaptchaLoadFailed;
            App.getAuthManager.RegisterFailed -= AuthManager_RegisterFailed;
        }

        public override string getTitle()
        {
            return Lang.current.registration;
        }

        public override string getBlockReason()
        {
            return Lang.current.registration_in_progress;
        }

        void AuthManager_CaptchaLoaded()
        {
            updateCaptcha();
        }

        void AuthManager_CaptchaLoadFailed()
        {

        }

        void AuthManager_UsernameAvailable()
        {
            progressBarCheckUsername.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hides the availability progress bar and shows the manager's id as given; ids 4 and 8
        /// have messages here, and typing in the e-mail box clears them again.
        /// </summary>
        void AuthManager_UsernameNotAvailable(int _errorId)
        {
            progressBarCheckUsername.Visibility = Visibility.Hidden;
            showError(_errorId);
        }

        /// <summary>
        /// Registration failures arrive as an id, and showError also unblocks the host that
        /// tryToRegister blocked.
        /// </summary>
        void AuthManager_RegisterFailed(int _errorId)
        {
            showError(_errorId);
        }

        private void txtUsername_LostFocus(object sender, RoutedEventArgs e)
        {
            // Availability is checked only for a non-empty address that matches the e-mail
            // pattern; a bad address shows error 2 and sends no request.
            if(!string.IsNullOrEmpty(txtUsername.Text.Trim()))
            {
                if(!Regexes.EMAIL.IsMatch(txtUsername.Text.Trim()))
                {
                    showError(AuthManager.ERROR_USERNAME_IS_NOT_CORRECT);
                    return;
                }

                checkIfUsernameAvailable();
            }
        }

        private void txtUsername_GotFocus(object sender, RoutedEventArgs e)
        {
            txtUsername.SelectAll();
        }

        private void txtUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing in the e-mail box clears only the errors about the e-mail or empty fields;
            // errors 5, 6 and 7 stay.
            if(errorId == AuthManager.ERROR_FIELDS_ARE_EMPTY || errorId == AuthManager.ERROR_USERNAME_IS_NOT_CORRECT || errorId == AuthManager.ERROR_USERNAME_ALREADY_USED || errorId == AuthManager.ERROR_USERNAME_EMAIL_NOT_SUPPORTED)
            {
                hideError();
            }
        }

        private void pwdPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            pwdPassword.SelectAll();
        }

        private void pwdConfirmPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            pwdConfirmPassword.SelectAll();
        }

        private void pwdConfirmPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // Compared after trimming, as in tryToRegister, so 'abc ' and 'abc' match, and two
            // empty fields match too.
            string password = pwdPassword.Password.Trim();
            string password2 = pwdConfirmPassword.Password.Trim();

            if(password != password2)
            {
                showError(AuthManager.ERROR_PASSWORDS_MISSMATCH);
                return;
            }

            // A match clears only the mismatch error and leaves any other message on screen.
            if(errorId == AuthManager.ERROR_PASSWORDS_MISSMATCH)
            {
                hideError();
            }
        }

        private void imageCaptcha_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same refresh sequence as in OnOpened.
            App.getAuthManager.updateCaptcha();
            updateCaptcha();
        }

        private void buttonBack_Click(object sender, RoutedEventArgs e)
        {
            switchPage(new LoginPage(hostWindow));
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            tryToRegister();
        }

        protected override void OnLocalized()
        {
            textPassword.Text = Lang.current.password;
            textConfirmPassword.Text = Lang.current.confirm_password;

            textCaptcha.Text = Lang.current.enter_code;
            imageCaptcha.ToolTip = Lang.current.click_to_refresh_captcha_image;

            // Redraws the error on screen in the new language.
            if(errorId != AuthManager.NO_ERROR)
            {
                showError(errorId);
            }

            buttonBack.Content = Lang.current.back;
        }

        private void checkIfUsernameAvailable()
        {
            // The bar stays visible until the manager raises UsernameAvailable or
            // UsernameNotAvailable.
            progressBarCheckUsername.Visibility = Visibility.Visible;

            string email = txtUsername.Text.Trim();

            App.getAuthManager.checkIfUsernameAvailable(email);
        }

        private void tryToRegister()
        {
            // Blocks before validating, and each failed check returns through showError, which
            // unblocks. After register is called, only RegisterFailed unblocks the host from this
            // page.
            block(Lang.current.registration_in_progress);

            string email = txtUsername.Text.Trim();
            string password = pwdPassword.Password.Trim();
            string password2 = pwdConfirmPassword.Password.Trim();
            string captchaCode = txtCaptcha.Text.Trim();

            // All four fields are required after trimming, and the order of the checks decides
            // which single error shows; for example, an empty captcha with mismatched passwords
            // gives 1, not 5.
            if(string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(password2) || string.IsNullOrEmpty(captchaCode))
            {
                showError(AuthManager.ERROR_FIELDS_ARE_EMPTY);
                return;
            }
            
            if(!Regexes.EMAIL.IsMatch(email))
            {
                showError(AuthManager.ERROR_USERNAME_IS_NOT_CORRECT);
                return;
            }

            if(password != password2)
            {
                showError(AuthManager.ERROR_PASSWORDS_MISSMATCH);
                return;
            }

            App.getAuthManager.register(email, password, captchaCode);
        }

        private void updateCaptcha()
        {
            System.Windows.Media.Imaging.BitmapImage captchaImage = App.getAuthManager.getCaptcha();

            // No captcha yet, so the image collapses and the loading bar takes its place in the
            // shared Grid cell.
            if(captchaImage == null)
            {
                imageCaptcha.Source = null;
                imageCaptcha.Visibility = Visibility.Collapsed;
                progressBarCaptcha.Visibility = Visibility.Visible;

                return;
            }

            imageCaptcha.Source = captchaImage;
            imageCaptcha.Visibility = Visibility.Visible;
            progressBarCaptcha.Visibility = Visibility.Collapsed;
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

                case AuthManager.ERROR_PASSWORDS_MISSMATCH:
                    textErrorMessage.Text = Lang.current.passwords_do_not_match;
                    break;

                case AuthManager.ERROR_CAPTCHA_CODE_INCORRECT:
                    textErrorMessage.Text = Lang.current.wrong_verification_code;
                    break;

                case AuthManager.ERROR_CAPTCHA_SESSION_HAS_EXPIRED:
                    textErrorMessage.Text = Lang.current.session_has_expired;
                    break;

                case AuthManager.ERROR_USERNAME_ALREADY_USED:
                    textErrorMessage.Text = Lang.current.user_already_exists;
                    break;

                case AuthManager.ERROR_USERNAME_EMAIL_NOT_SUPPORTED:
                    textErrorMessage.Text = Lang.current.email_not_supported;
                    break;

                default:
                    textErrorMessage.Text = "NOT SPECIFIED " + _errorId;
                    break;
            }
        }

        private void hideError()
        {
            errorId = AuthManager.NO_ERROR;

            textErrorMessage.Visibility = Visibility.Hidden;
        }
    }
}
