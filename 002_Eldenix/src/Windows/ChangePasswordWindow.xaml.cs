using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using Eldenix.Connection;
using Eldenix.Utils;
using Eldenix.Properties;
using Eldenix.Preferences;
using Eldenix.RPC;

namespace Eldenix.Windows {
	/// <summary>
	/// ChangePasswordWindow.xaml
	/// </summary>
	public partial class ChangePasswordWindow : BaseWindow {

		public const int ERR_FIELDS_NOT_FIELD = 200;
		public const int ERR_WRONG_OLD_PASS = 201;
		public const int ERR_PASSWORDS_MISTMACH = 202;

		private int lastErr;
		private bool isBlocked;

		public ChangePasswordWindow() {
			InitializeComponent();
			
			Rpc.eChangePassword += new RpcChangePasswordHandler(api_eChangePass);
			Rpc.eError += new RpcErrorHandler(api_eError);
			InternetStateWatcher.InternetStateChanged += InternetStateWatcher_InternetStateChanged;
			InternetStateWatcher_InternetStateChanged();

			text_error.Visibility = Visibility.Collapsed;
		}

		protected override void OnClosing(CancelEventArgs e) {
			base.OnClosing(e);
			if (isBlocked) {
				e.Cancel = true;
				return;
			}
			Rpc.eChangePassword -= new RpcChangePasswordHandler(api_eChangePass);
			Rpc.eError -= new RpcErrorHandler(api_eError);
			InternetStateWatcher.InternetStateChanged -= InternetStateWatcher_InternetStateChanged;
		}

		//==========================================================================================================
		// API

		private void api_eError(int _value) {
			showErr(_value);
		}

		private void api_eChangePass() {
			Pref.password = pwd_newpass.Password;
			Pref.save();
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

		protected override void Localize() {
			Title = Lang.current.change_password;

			text_oldpass.Text = Lang.current.old_password;
			text_newpass.Text = Lang.current.new_password;
			text_confirmPass.Text = Lang.current.confirm_password;

			btn_cancel.Content = Lang.current.cancel;
		}

		private void block(string _msg, bool _hard) {
			if (_hard) {
				isBlocked = true;
				btn_cancel.IsEnabled = false;
			}
			// навсякий случай
			btn_ok.IsEnabled = false;
			txt_blocker.Text = _msg;
			grd_blocker.Visibility = Visibility.Visible;

			grd_content.Visibility = Visibility.Hidden;
			grd_content.IsEnabled = false;
		}

		private void unblock() {
			isBlocked = false;
			btn_ok.IsEnabled = true;
			btn_cancel.IsEnabled = true;
			grd_blocker.Visibility = Visibility.Collapsed;

			grd_content.Visibility = Visibility.Visible;
			grd_content.IsEnabled = true;
		}

		private void InternetStateWatcher_InternetStateChanged() {
			if (InternetStateWatcher.IsInternetAvailable) {
				unblock();
			} else {
				block(Lang.current.waiting_for_internet_connection, false);
			}
		}

		private void tryToChangePass() {
			block(Lang.current.changing_password, true);
			
			string _old = pwd_oldpass.Password.Trim();
			string _new = pwd_newpass.Password.Trim();
			string _cfr = pwd_confirmPass.Password.Trim();

			if (String.IsNullOrEmpty(_old) || String.IsNullOrEmpty(_new) || String.IsNullOrEmpty(_cfr)) {
				showErr(ERR_FIELDS_NOT_FIELD);
				return;
			}
			
			if (_old != Pref.password) {
				showErr(ERR_WRONG_OLD_PASS);
				return;
			}

			if (_new != _cfr ) {
				showErr(ERR_PASSWORDS_MISTMACH);
				return;
			}

			Rpc.rChangePassword(Base64.encode(_new));
		}
		
		private void showErr(int _errCode) {
			unblock();
			text_error.Visibility = Visibility.Visible;
			lastErr = _errCode;

			switch (_errCode) {
				case ERR_FIELDS_NOT_FIELD: text_error.Text = Lang.current.all_fields_should_be_filled_in; break;
				case ERR_WRONG_OLD_PASS: text_error.Text = Lang.current.wrong_old_password; break;
				case ERR_PASSWORDS_MISTMACH: text_error.Text = Lang.current.passwords_do_not_match; break;
				
				// Ошибки причиной которых является неверные изменения в API сервера
				case 7: text_error.Text = Lang.current.wrong_old_password; break;
				case 102:
				case 100: text_error.Text = Lang.current.internal_server_error; break;
				case 101:
				default: text_error.Text = "NOT SPECIFIED " + _errCode; break;
			}
		}
	}
}
