/*
 * Changes the user's password through a dialog. It checks the three password fields locally, then
 * asks the app's settings manager to make the change and waits for its success or failure event.
 * An overlay hides the form while the network is unavailable (a soft block) or while a request is
 * pending (a hard block). A hard block also disables Cancel and stops the window from closing
 * until something unblocks it. The constructor subscribes to events, and those subscriptions are
 * removed only once a close goes ahead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using Eldenix.utils;
using Eldenix.Properties;
using Eldenix.views;

namespace Eldenix.settings.views {
	/// <summary>
	/// ChangePasswordDialog.xaml
	/// </summary>
	public partial class ChangePasswordDialog : BaseWindow {

		/// <summary>
		/// Holds the code most recently passed to showErr.
		/// </summary>
		private int lastErr;
		/// <summary>
		/// True only during a hard block. OnClosing checks it and cancels any close while it is
		/// set.
		/// </summary>
		private bool isBlocked;

		public ChangePasswordDialog() {
			InitializeComponent();
			
			App.getSettingsManager.PasswordChanged += SettingsManager_PasswordChanged;
			App.getSettingsManager.PasswordChangeFailed += SettingsManager_PasswordChangeFailed;
			NetworkState.NetworkStateChanged += NetworkState_NetworkStateChanged;
			// Called once directly so the dialog opens blocked or unblocked to match the current
			// connectivity, instead of waiting for the first change event.
			NetworkState_NetworkStateChanged();

			text_error.Visibility = Visibility.Collapsed;
		}

		protected override void OnClosing(CancelEventArgs e) {
			base.OnClosing(e);
			// While a request is pending, the close is cancelled and the handlers stay subscribed,
			// so the result event still reaches this dialog.
			if (isBlocked) {
				e.Cancel = true;
				return;
			}
			// Without these removals the closed dialog would keep receiving events from these
			// longer-lived sources.
			App.getSettingsManager.PasswordChanged -= SettingsManager_PasswordChanged;
			App.getSettingsManager.PasswordChangeFailed -= SettingsManager_PasswordChangeFailed;
			NetworkState.NetworkStateChanged -= NetworkState_NetworkStateChanged;
		}

		//==========================================================================================================
		// API

		private void SettingsManager_PasswordChangeFailed(int _value) {
			showErr(_value);
		}

		private void SettingsManager_PasswordChanged() {
			// Cleared before setting DialogResult, because setting it closes the window and
			// OnClosing would cancel that close while isBlocked is still true.
			isBlocked = false;
			DialogResult = true;
		}

		//==========================================================================================================
		// EVENTS

		private void btn_cancel_Click(object sender, RoutedEventArgs e) {
			DialogResult = false;
		}

		private void btn_ok_Click(object sender, RoutedEventArgs e) {
			tryToChangePass();
		}

		private void passwordChanged(object sender, RoutedEventArgs e) {
			
		}

		private void select_GotFocus(object sender, RoutedEventArgs e) {
			if (sender is TextBox) {
				(sender as TextBox).SelectAll();
			} else if (sender is PasswordBox ) {
				(sender as PasswordBox).SelectAll();
			}
		}

		//==========================================================================================================
		// PRIVATE

		protected override void OnLocalized() {
			Title = Lang.current.change_password;

			text_oldpass.Text = Lang.current.old_password;
			text_newpass.Text = Lang.current.new_password;
			text_confirmPass.Text = Lang.current.confirm_password;

			btn_cancel.Content = Lang.current.cancel;
		}

		/// <summary>
		/// A soft block (offline) leaves Cancel usable so the user can still leave the dialog.
		/// </summary>
		private void block(string _msg, bool _hard) {
			if (_hard) {
				isBlocked = true;
				btn_cancel.IsEnabled = false;
			}
			// навсякий случай
			btn_ok.IsEnabled = false;
			txt_blocker.Text = _msg;
			grd_blocker.Visibility = Visibility.Visible;

			// Hidden keeps the form's layout space, and disabling it blocks input behind the
			// overlay.
			grd_content.Visibility = Visibility.Hidden;
			grd_content.IsEnabled = false;
		}

		/// <summary>
		/// Resets everything block sets, including the hard flag, so a network-available event also
		/// ends a hard block.
		/// </summary>
		private void unblock() {
			isBlocked = false;
			btn_ok.IsEnabled = true;
			btn_cancel.IsEnabled = true;
			grd_blocker.Visibility = Visibility.Collapsed;

			grd_content.Visibility = Visibility.Visible;
			grd_content.IsEnabled = true;
		}

		private void NetworkState_NetworkStateChanged() {
			if (NetworkState.IsNetworkAvailable) {
				unblock();
			} else {
				block(Lang.current.waiting_for_internet_connection, false);
			}
		}

		/// <summary>
		/// Blocks first. Every validation failure goes through showErr, which unblocks, so the form
		/// comes back with an error message.
		/// </summary>
		private void tryToChangePass() {
			block(Lang.current.changing_password, true);
			
			// Trimming makes " abc " and "abc" compare equal.
			string _old = pwd_oldpass.Password.Trim();
			string _new = pwd_newpass.Password.Trim();
			string _cfr = pwd_confirmPass.Password.Trim();

			if (String.IsNullOrEmpty(_old) || String.IsNullOrEmpty(_new) || String.IsNullOrEmpty(_cfr)) {
				showErr(SettingsManager.ERROR_FIELDS_ARE_EMPTY);
				return;
			}
			
			// The old password is checked against the locally stored value before any request is
			// made.
			if (_old != Settings.password) {
				showErr(SettingsManager.ERROR_OLD_PASSWORD_INCORRECT);
				return;
			}

			if (_new != _cfr ) {
				showErr(SettingsManager.ERROR_PASSWORDS_MISSMATCH);
				return;
			}

			// From here the dialog stays hard-blocked until the manager raises PasswordChanged or
			// PasswordChangeFailed.
			App.getSettingsManager.changePassword(_new);
		}
		
		/// <summary>
		/// Also handles failure codes from the manager. Any code outside the three known ones falls
		/// back to the raw number, e.g. 7 gives "NOT SPECIFIED 7".
		/// </summary>
		private void showErr(int _errCode) {
			unblock();
			text_error.Visibility = Visibility.Visible;
			lastErr = _errCode;

			switch (_errCode) {
				case SettingsManager.ERROR_FIELDS_ARE_EMPTY: text_error.Text = Lang.current.all_fields_should_be_filled_in; break;
				case SettingsManager.ERROR_OLD_PASSWORD_INCORRECT: text_error.Text = Lang.current.wrong_old_password; break;
				case SettingsManager.ERROR_PASSWORDS_MISSMATCH: text_error.Text = Lang.current.passwords_do_not_match; break;
				default: text_error.Text = "NOT SPECIFIED " + _errCode; break;
			}
		}
	}
}
