/*
 * Startup window whose status line reads initialization while NetworkState reports the network
 * available and a waiting message otherwise. It also offers proxy settings and exit buttons. It
 * listens for network changes from construction until it closes, and a confirmed proxy dialog
 * makes NetworkState update.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using Eldenix;
using Eldenix.Windows;

using Eldenix.RPC;
using Eldenix.Utils;

namespace Eldenix.Windows {
	public partial class StartWindow : BaseWindow {
		public StartWindow() {
			InitializeComponent();
			Eldenix.utils.NetworkState.NetworkStateChanged += NetworkState_NetworkStateChanged;
			// Called once directly so the status text is right before any change event fires.
			NetworkState_NetworkStateChanged();
			Title = "Eldenix";
		}

		protected override void OnClosed(EventArgs e) {
			Eldenix.utils.NetworkState.NetworkStateChanged -= NetworkState_NetworkStateChanged;
		}

		void NetworkState_NetworkStateChanged() {
			txt_blocker.Text = Eldenix.utils.NetworkState.IsNetworkAvailable ? Lang.current.initialization : Lang.current.waiting_for_internet_connection;
		}

		private void btn_proxy_Click(object sender, RoutedEventArgs e) {
			ProxyDialog dialog = new ProxyDialog();
			dialog.Owner = this;
			bool? result = dialog.ShowDialog();
			if (result.HasValue && result == true) {
				Eldenix.utils.NetworkState.update();
			}
		}

		private void btn_exit_Click(object sender, RoutedEventArgs e) {
			if (Application.Current != null) Application.Current.Shutdown(0);
		}

		protected override void Localize() {
			// Repeats the network check so the status text switches language along with the
			// buttons.
			txt_blocker.Text = Eldenix.utils.NetworkState.IsNetworkAvailable ? Lang.current.initialization : Lang.current.waiting_for_internet_connection;
			btn_proxy.Content = Lang.current.proxy_settings;
			btn_exit.Content = Lang.current.exit;
		}
	}
}
