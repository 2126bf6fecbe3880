/*
 * Collects manual proxy host, port, username and password, and passes them to Pref.setManualProxy
 * only when the dialog closes with OK.
 */
using Eldenix.Preferences;
using Eldenix.Utils;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Eldenix.Windows {
	public partial class ProxyDialog : BaseWindow {
		private readonly Regex DIGITS = new Regex("[0-9]+");

		public ProxyDialog() : base() {
			InitializeComponent();

			Title = Lang.current.proxy_settings;
			text_host.Text = Lang.current.host;
			text_port.Text = Lang.current.port;
			text_username.Text = Lang.current.username;
			text_password.Text = Lang.current.password;
			btn_cancel.Content = Lang.current.cancel;
		}

		protected override void OnClosed(EventArgs e) {
			base.OnClosed(e);

			// Nothing is saved on cancel, or when host or port is empty after trimming; username
			// and password may be empty.
			if(DialogResult == true) {
				string host = txt_host.Text.Trim();
				string port = txt_port.Text.Trim();
				string username = txt_username.Text.Trim();
				string password = pwd_password.Password.Trim();

				if(!string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(port)) {
					Pref.setManualProxy(host, port, username, password);
				}
			}
		}

		private void txt_port_PreviewTextInput(object sender, TextCompositionEventArgs e) {
			// Input that contains no digit is dropped before it reaches the box.
			if(!DIGITS.IsMatch(e.Text)) e.Handled = true;
		}

		private void txt_port_TextChanged(object sender, TextChangedEventArgs e) {
			TextBox tb = sender as TextBox;
			// An empty box is left alone, so OK with no port saves nothing.
			if (tb.Text == string.Empty) return;
			int n = 0; int.TryParse(tb.Text, out n);
			// Clamps to the highest TCP port, so typing 70000 leaves 65535, while text that does
			// not parse becomes 0.
			if(n > 65535) n = 65535;
			tb.Text = n.ToString();
			// Rewriting Text moves the caret, so it is put back at the end.
			tb.Select(tb.Text.Length, 0);
		}

		private void btn_ok_Click(object sender, RoutedEventArgs e) {
			DialogResult = true;
		}

		private void btn_cancel_Click(object sender, RoutedEventArgs e) {
			DialogResult = false;
		}
	}
}
