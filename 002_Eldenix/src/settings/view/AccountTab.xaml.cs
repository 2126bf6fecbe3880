/*
 * Drives the account tab: it shows the signed-in username and offers either change-password or
 * registration depending on that name. It also manages linking other accounts through
 * App.getPaymentManager. Link and unlink results arrive through the public PaymentManager_
 * methods, which refresh the list or show a success or error message in textMessage. The
 * linked-accounts area switches between three states: a loading blocker, a code-entry layout when
 * nothing is linked, and a list layout when accounts exist.
 */
using Eldenix.payment;
using Eldenix.payment.models;
using Eldenix.payment.views;
using Eldenix.settings.views;
using Eldenix.utils;
using Eldenix.views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Eldenix.settings.view
{
    public partial class AccountTab : BaseUserControl
    {
        /// <summary>
        /// A star height makes the link-accounts row take the remaining space while the
        /// linked-accounts list is shown; otherwise the row is set to Auto.
        /// </summary>
        private readonly GridLength STAR_GRID_SIZE = new GridLength(1, GridUnitType.Star);

        public AccountTab()
        {
            this.InitializeComponent();
            // The message area stays hidden until a link or unlink result is shown.
            textMessage.hideMessage();
        }

        public void PaymentManager_LinkedAccountsUpdated()
        {
            var linkedAccounts = App.getPaymentManager.getLinkedAccounts;
            // A null list means the payment manager has no result yet. The grid is hidden and the
            // blocker covers the area, showing the loading text that OnLocalized puts in its
            // caption.
            if (linkedAccounts == null)
            {
                gridLinkAccounts.Visibility = Visibility.Hidden;
                blockerLinkAccounts.Visibility = Visibility.Visible;
                return;
            }

            gridLinkAccounts.Visibility = Visibility.Visible;
            blockerLinkAccounts.Visibility = Visibility.Hidden;

            txtUserLinkCode.Text = App.getPaymentManager.getUserLinkCode;

            // The list is rebuilt from scratch on each update, with every LinkedAccount wrapped in
            // a LinkedAccountView, and any previous selection is lost.
            listBoxLinkedAccounts.Items.Clear();
            foreach (LinkedAccount linkedAccount in linkedAccounts)
            {
                listBoxLinkedAccounts.Items.Add(new LinkedAccountView(linkedAccount));
            }

            // With at least one linked account, the list gets the star-height row and the
            // code-entry panel collapses. With none, the list collapses, the row shrinks to its
            // content and code entry is shown instead.
            if (listBoxLinkedAccounts.Items != null && listBoxLinkedAccounts.Items.Count > 0)
            {
                gridLinkedAccounts.Visibility = Visibility.Visible;
                rowLinkAccounts.Height = STAR_GRID_SIZE;
                stackPanelLinkCode.Visibility = Visibility.Collapsed;
            }
            else
            {
                gridLinkedAccounts.Visibility = Visibility.Collapsed;
                rowLinkAccounts.Height = GridLength.Auto;
                stackPanelLinkCode.Visibility = Visibility.Visible;
            }
        }

        public void PaymentManager_AccountLinked()
        {
            textMessage.showMessage(Lang.current.link_account_success);
        }

        public void PaymentManager_AccountLinkFailed(int _accountLinkErrorId)
        {
            showError(_accountLinkErrorId);
        }

        public void PaymentManager_AccountUnlinked()
        {
            textMessage.showMessage(Lang.current.unlink_account_success);
        }

        public void PaymentManager_AccountUnlinkFailed(int _accountUnlinkErrorId)
        {
            showError(_accountUnlinkErrorId);
        }

        private void txtUsername_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            txtUsername.SelectAll();
        }

        private void buttonChangeAccount_Click(object sender, RoutedEventArgs e)
        {
            App.getAuthManager.logout();
        }

        private void buttonChangePassword_Click(object sender, RoutedEventArgs e)
        {
            new ChangePasswordDialog().ShowDialog();
        }

        private void buttonRegistration_Click(object sender, RoutedEventArgs e)
        {
            App.getAuthManager.showRegisterWindow();
        }

        private void buttonLink_Click(object sender, RoutedEventArgs e)
        {
            // Surrounding whitespace is trimmed, and a blank or whitespace-only entry sends no
            // request.
            string linkCode = txtLinkCode.Text.Trim();
            if (!string.IsNullOrEmpty(linkCode))
            {
                App.getPaymentManager.linkAccount(linkCode);
            }
        }

        private void listBoxLinkedAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            buttonUnlinkAccount.IsEnabled = listBoxLinkedAccounts.SelectedItem != null;
        }

        private void buttonUnlinkAccount_Click(object sender, RoutedEventArgs e)
        {
            // Selected items are LinkedAccountView wrappers, so the account id is read from the
            // wrapped linkedAccount.
            if (listBoxLinkedAccounts.SelectedItem != null)
            {
                LinkedAccount linkedAccount = (listBoxLinkedAccounts.SelectedItem as LinkedAccountView).linkedAccount;
                App.getPaymentManager.unlinkAccount(linkedAccount.id);
            }
        }

        public void setControlsStateFromSettings()
        {
            txtUsername.Text = Settings.username;

            if (Settings.username.Contains("@eldenix"))
            {
                buttonChangePassword.Visibility = Visibility.Collapsed;
                buttonRegistration.Visibility = Visibility.Visible;
            }
            else
            {
                buttonChangePassword.Visibility = Visibility.Visible;
                buttonRegistration.Visibility = Visibility.Collapsed;
            }

            App.getPaymentManager.updateLinkedAccounts();
        }

        protected override void OnLocalized()
        {
            groupBoxAccount.Header = Lang.current.your_account;
            textUsername.Text = Lang.current.username;
            buttonChangeAccount.Content = Lang.current.change_account;
            buttonChangePassword.Content = Lang.current.change_password;
            buttonRegistration.Content = Lang.current.registration;

            groupBoxLinkAccounts.Header = Lang.current.link_accounts;
            textUserLinkCode.Text = Lang.current.your_code;
            textLinkCode.Text = Lang.current.enter_code_to_link;
            buttonLink.Content = Lang.current.link;
            textLinkedAccounts.Text = Lang.current.linked_accounts;
            buttonUnlinkAccount.Content = Lang.current.unlink_account;
            textLinkAccountsBlockReason.Text = Lang.current.loading;
        }

        /// <summary>
        /// Maps the payment manager's link and unlink error codes to localized messages. Any other
        /// code is shown as NOT SPECIFIED followed by the number, for example NOT SPECIFIED 7.
        /// </summary>
        private void showError(int _errorId)
        {
            switch (_errorId)
            {
                case PaymentManager.ERROR_INCORRECT_LINK_CODE:
                    textMessage.showErrorMessage(Lang.current.link_account_failed_no_such_code);
                    break;
                case PaymentManager.ERROR_INCORRECT_LINK_ACCOUNT:
                    textMessage.showErrorMessage(Lang.current.link_account_failed_wrong_account);
                    break;
                case PaymentManager.ERROR_CANNOT_UNLINK_MASTER_ACCOUNT:
                    textMessage.showErrorMessage(Lang.current.unlink_account_no_master_delete);
                    break;
                default:
                    textMessage.showErrorMessage("NOT SPECIFIED " + _errorId);
                    break;
            }
        }
    }
}
