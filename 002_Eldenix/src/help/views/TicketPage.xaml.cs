/*
 * Collects an email address and a message and sends them as a support ticket through the help
 * manager. The send button validates locally and shows the first failed check. A valid form blocks
 * the page and waits for the manager's sent or failed event, moving to the confirmation page on
 * success. The current error code is kept so a language change can show its message again.
 */
using Eldenix.log;
using Eldenix.utils;
using Eldenix.views;
using System.Windows;
using System.Windows.Controls;

namespace Eldenix.help.views
{
    public partial class TicketPage : BasePage
    {
        /// <summary>
        /// Error codes used by showError; an errorId of 0 means no error is showing. Send failures
        /// from the help manager are passed through unchanged, so their ids share this numbering.
        /// </summary>
        private const int ERROR_EMAIL_EMPTY = 1;
        private const int ERROR_EMAIL_INVALID = 2;
        private const int ERROR_MESSAGE_TOSHORT = 3;
        private const int ERROR_NOT_SENT = 4;

        private int errorId = 0;

        public TicketPage(BasePageHostWindow _parentWindow) : base(_parentWindow)
        {
            InitializeComponent();
        }

        public override void OnOpened()
        {
            App.getHelpManager.TicketSent += HelpManager_TicketSent;
            App.getHelpManager.TicketSendFailed += HelpManager_TicketSendFailed;
            hideError();
        }

        public override void OnClosed()
        {
            App.getHelpManager.TicketSent -= HelpManager_TicketSent;
            App.getHelpManager.TicketSendFailed -= HelpManager_TicketSendFailed;
        }

        public override string getTitle()
        {
            return Lang.current.leave_a_message;
        }

        public override string getBlockReason()
        {
            return Lang.current.sending;
        }

        private void HelpManager_TicketSent()
        {
            switchPage(new TicketCreatedPage(hostWindow));
        }

        private void HelpManager_TicketSendFailed(int _ticketSendErrorId)
        {
            showError(_ticketSendErrorId);
        }

        /// <summary>
        /// Any edit to either field clears the shown error.
        /// </summary>
        private void ticketField_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            hideError();
        }

        private void buttonBack_Click(object sender, RoutedEventArgs e)
        {
            switchPage(new FaqPage(hostWindow));
        }

        private void buttonSend_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order: empty email, an email failing the shared email pattern, then a
            // message shorter than 10 characters after trimming. Only the first failure is shown,
            // so an empty email with an empty message reports only the email.
            var email = txtYourEmail.Text.Trim();
            var description = txtMessage.Text.Trim();

            if (email.Length == 0)
            {
                showError(ERROR_EMAIL_EMPTY);
                return;
            }

            if (Regexes.EMAIL.IsMatch(email) == false)
            {
                showError(ERROR_EMAIL_INVALID);
                return;
            }

            if (description.Length < 10)
            {
                showError(ERROR_MESSAGE_TOSHORT);
                return;
            }

            // The page stays blocked until TicketSent or TicketSendFailed arrives.
            block(Lang.current.sending);
            App.getHelpManager.sendTicket(email, description);
        }

        private void showError(int _errorId)
        {
            // Unblocking here lets this method also handle a failed send, which arrives while the
            // page is blocked. An id outside the four codes still makes the message visible but
            // leaves its earlier text.
            unblock();

            errorId = _errorId;
            textErrorMessage.Visibility = Visibility.Visible;

            switch(_errorId)
            {
                case ERROR_EMAIL_EMPTY:
                    textErrorMessage.Text = Lang.current.email_must_be_filled;
                    break;
                case ERROR_EMAIL_INVALID:
                    textErrorMessage.Text = Lang.current.email_is_not_valid;
                    break;
                case ERROR_MESSAGE_TOSHORT:
                    textErrorMessage.Text = Lang.current.message_is_too_short;
                    break;
                case ERROR_NOT_SENT:
                    textErrorMessage.Text = Lang.current.failed_to_send_ticket;
                    break;
            }
        }

        private void hideError()
        {
            errorId = 0;
            textErrorMessage.Visibility = Visibility.Collapsed;
        }

        protected override void OnLocalized()
        {
            // Showing the stored error again reloads its text in the new language.
            if(errorId != 0)
            {
                showError(errorId);
            }

            textExcuse.Text = Lang.current.ticket_excuse;
            textYourEmail.Text = Lang.current.your_email;
            textMessage.Text = Lang.current.message;

            buttonBack.Content = Lang.current.back;
            buttonSend.Content = Lang.current.send;
        }
    }
}
