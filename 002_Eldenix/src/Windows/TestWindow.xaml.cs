/*
 * Developer window with one button for each screen or action, used to open windows, dialogs and
 * notifications by hand. Some windows open modal with this window as owner, others modal without
 * an owner or non-modal. The about, preferences, chat and FAQ screens open through the App and
 * TechsupportController helpers. The chat notification carries a prepared delegate so that
 * clicking it opens the chat window.
 */
using Eldenix.Techsupport;
using Eldenix.Utils;
using System.Windows;

namespace Eldenix.Windows {
	public partial class TestWindow : Window {
		/// <summary>
		/// Created once and handed to the chat notification as its click action.
		/// </summary>
		private SimpleHandler openChatDelegate = new SimpleHandler(TechsupportController.openChatWindow);

		public TestWindow() {
			InitializeComponent();
		}

		private void btn_start_window_Click(object sender, RoutedEventArgs e) {
			StartWindow window = new StartWindow();
			window.Show();
		}

		private void btn_proxy_dialog_Click(object sender, RoutedEventArgs e) {
			ProxyDialog dialog = new ProxyDialog();
			dialog.Owner = this;
			// Internet state is refreshed only after OK, when the dialog may have stored new proxy
			// settings.
			if(dialog.ShowDialog() == true) {
				InternetStateWatcher.refresh();
			}

		}

		private void btn_coupon_window_Click(object sender, RoutedEventArgs e) {
			CouponWindow window = new CouponWindow();
			window.Owner = this;
			window.ShowDialog();
		}

		private void btn_change_password_window_Click(object sender, RoutedEventArgs e) {
			ChangePasswordWindow window = new ChangePasswordWindow();
			window.ShowDialog();
		}

		private void btn_about_window_Click(object sender, RoutedEventArgs e) {
			App.openAbout();
		}

		private void btn_authorization_window_Click(object sender, RoutedEventArgs e) {
			AuthorizationWindow window = new AuthorizationWindow(AuthorizationWindow.LOGIN_STATE);
			window.ShowDialog();
		}

		private void btn_chat_window_Click(object sender, RoutedEventArgs e) {
			TechsupportController.openChatWindow();
		}

		private void btn_command_dialog_Click(object sender, RoutedEventArgs e) {
			TechsupportController.send("!ipconfig");
		}

		private void btn_preferences_window_Click(object sender, RoutedEventArgs e) {
			App.openPreferencesWindow();
		}

		private void btn_faq_Click(object sender, RoutedEventArgs e) {
			TechsupportController.openFaqWindow();
		}

		private void btn_show_notify_Click(object sender, RoutedEventArgs e) {
			TaskbarIcon.showNotify(NotifyType.INFO, "Test message\nTest message. Test message", null, false);
		}

		private void btn_show_chat_notify_Click(object sender, RoutedEventArgs e) {
			TaskbarIcon.showNotify(NotifyType.INFO, $"{Lang.current.new_incoming_message}\nTest chat message. Test chat message", openChatDelegate, false);
		}

		/// <summary>
		/// Logout is an instance method, so the running App is taken from Application.Current.
		/// </summary>
		private void btn_logout_Click(object sender, RoutedEventArgs e) {
			(Application.Current as App).logout();
		}
	}
}
