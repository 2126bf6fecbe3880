/*
 * Keeps the main window's menu and footer in step with the payment, help, connection and traffic
 * managers, and opens the other windows and pages from the menu. The constructor subscribes to the
 * managers' events and draws every section once, and OnClosing removes those subscriptions. Each
 * event handler redraws only its own section: the payment submenu, the chat icon, the footer
 * state, the traffic tooltip or the progress bar. The static open methods keep one window at a
 * time in the instance field and reset its content to the main page each time it is opened.
 */
using Eldenix.connection;
using Eldenix.connection.views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using Eldenix.payment;
using Eldenix.payment.models;
using Eldenix.payment.views;
using Eldenix.utils;
using Eldenix.help;
using Eldenix.settings.views;
using Eldenix.help.views;
using System.Windows.Input;
using Eldenix.updates.views;
using Eldenix.updates;
using Eldenix.views;
using System.Windows.Media.Animation;

namespace Eldenix.main {
	public partial class MainWindow : BasePageHostWindow {
		
		/// <summary>
		/// Holds the only open window, or null once it has closed, so the static open methods can
		/// build a new one when needed.
		/// </summary>
		private static MainWindow instance = null;

		/// <summary>
		/// Invariant number format with a space as the group separator, so 2000 formats as "2 000"
		/// on any locale.
		/// </summary>
		private NumberFormatInfo format;

		public MainWindow() {
			// The named menu items and footer parts must exist before anything below uses them.
			this.InitializeComponent();

			// Format connection mb/kb
			format = (NumberFormatInfo) CultureInfo.InvariantCulture.NumberFormat.Clone();
			format.NumberGroupSeparator = " ";

			// Pulses the envelope icon between full opacity and 0.3, taking 500 ms each way,
			// forever, whether or not the chat item is visible.
			DoubleAnimation animation = new DoubleAnimation();
			animation.From = 1;
			animation.To = 0.3;
			animation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
			animation.AutoReverse = true;
			animation.RepeatBehavior = RepeatBehavior.Forever;
			imageNewChatMessge.BeginAnimation(OpacityProperty, animation);

			// The managers keep these handlers alive, so each one must be removed in OnClosing, or
			// a closed window would keep receiving updates.
			App.getPaymentManager.SubscriptionsUpdated += PaymentManager_SubscriptionsUpdated;
			App.getPaymentManager.PaymentCodeAndRateUpdated += PaymentManager_PaymentCodeAndRateUpdated;
			App.getHelpManager.NewChatItemsCountChanged += HelpManager_NewChatItemsCountChanged;
			App.getConnectionManager.ConnectionStateChanged += ConnectionManager_ConnectionStateChanged;
			App.getConnectionStatisticManager.StatisticUpdated += ConnectionStatisticManager_StatisticUpdated;
			App.getConnectionManager.ConnectionProgressChanged += ConnectionManager_ConnectionProgressChanged;

			// Draws the current state once, because the events only report later changes.
			updatePaymentMenu();
			updateNewChatMessageMenu();
			updateConnectionState();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
			// A WPF window cannot be shown again after it closes, so clearing the field makes the
			// next open call build a new window.
			instance = null;

			App.getPaymentManager.SubscriptionsUpdated -= PaymentManager_SubscriptionsUpdated;
			App.getPaymentManager.PaymentCodeAndRateUpdated -= PaymentManager_PaymentCodeAndRateUpdated;
			App.getHelpManager.NewChatItemsCountChanged -= HelpManager_NewChatItemsCountChanged;
			App.getConnectionManager.ConnectionStateChanged -= ConnectionManager_ConnectionStateChanged;
			App.getConnectionStatisticManager.StatisticUpdated -= ConnectionStatisticManager_StatisticUpdated;
			App.getConnectionManager.ConnectionProgressChanged -= ConnectionManager_ConnectionProgressChanged;
		}

		public override String getTitle() {
			return "Eldenix";
		}

		// Events

		private void menuItemSettings_Click(object sender, RoutedEventArgs e) {
			SettingsWindow.openSingleInstance();
		}

		private void menuItemSelectCountry_Click(object sender, RoutedEventArgs e) {
			switchPage(new SelectCountryPage(this));
		}

		private void menuItemConnectionDetails_Click(object sender, RoutedEventArgs e) {
			ConnectionDetailsWindow.openSingleInstance();
		}

		private void menuItemCloseApplication_Click(object sender, RoutedEventArgs e) {
			App.close();
		}

		private void menuItemSubscription_Click(object sender, RoutedEventArgs e) {
			// The Tag is set in createPaymentMenuItem, the only place this handler is attached.
			Subscription subscription = (sender as MenuItem).Tag as Subscription;
			PaymentManager.openPaymentWebpage(subscription);
		}

		private void menuItemActivateCoupon_Click(object sender, RoutedEventArgs e) {
			ActivateCouponWindow.openSingleInstance();
		}
		
		private void menuItemTechsupport_Click(object sender, RoutedEventArgs e) {
			HelpWindow.openFaqPage();
		}

		private void menuItemManuals_Click(object sender, RoutedEventArgs e) {
			Urls.openUrlIgnoringErrors("https://www.eldenix.net/docs/how-to-use-eldenix/");
		}

		private void menuItemCheckForUpdates_Click(object sender, RoutedEventArgs e) {
			UpdateWindow.openCheckingForUpdatesPage();
		}
		
		private void menuItemAbout_Click(object sender, RoutedEventArgs e) {
			AboutWindow.openSingleInstance();
		}

		private void menuItemNewChatMessage_Click(object sender, RoutedEventArgs e) {
			HelpWindow.openChatPage();
		}

		/// <summary>
		/// Any mouse button pressed anywhere on the footer opens the details.
		/// </summary>
		private void footer_MouseDown(object sender, MouseButtonEventArgs e) {
			ConnectionDetailsWindow.openSingleInstance();
		}

		// Payment

		private void PaymentManager_SubscriptionsUpdated() {
			updatePaymentMenu();
		}

		private void PaymentManager_PaymentCodeAndRateUpdated() {
			updatePaymentMenu();
		}

		private void updatePaymentMenu() {
			// The submenu is rebuilt from scratch on every call, so repeated updates never
			// duplicate items.
			menuItemPayments.Items.Clear();

			// Subscriptions

			List<Subscription> subscriptions = App.getPaymentManager.getSubscriptions;

			// First time no subscriptions

			if (subscriptions == null) {
				// Null means the subscriptions have not loaded yet and shows a disabled
				// placeholder; an empty list shows no placeholder, only the separator and coupon
				// item.
				MenuItem menuItemLoading = new MenuItem();
				menuItemLoading.IsEnabled = false;
				menuItemLoading.Header = Lang.current.loading;
				menuItemPayments.Items.Add(menuItemLoading);
			} else {
				// Menu Items for Packets

				foreach (Subscription s in subscriptions) {
					if (s.type == SubscriptionType.PACKET) {
						menuItemPayments.Items.Add(createPaymentMenuItem(s));
					}
				}

				// Separator

				if (menuItemPayments.Items.Count > 0) {
					menuItemPayments.Items.Add(new Separator());
				}

				// Menu Items for Membership

				foreach (Subscription s in subscriptions) {
					if (s.type == SubscriptionType.SIMPLE) {
						menuItemPayments.Items.Add(createPaymentMenuItem(s));
					}
				}
			}

			// Separator

			menuItemPayments.Items.Add(new Separator());

			// Activate Coupon

			MenuItem menuItemActivateCoupon = new MenuItem();
			menuItemActivateCoupon.Header = Lang.current.coupon_activation;
			menuItemActivateCoupon.Click += menuItemActivateCoupon_Click;
			menuItemPayments.Items.Add(menuItemActivateCoupon);
		}

		private MenuItem createPaymentMenuItem(Subscription _subscription) {
			MenuItem menuItemSubscription = new MenuItem();
			// The header shows the subscription text followed by its price from the payment
			// manager in parentheses.
			menuItemSubscription.Header = string.Format("{0} ({1})", _subscription.ToString(), App.getPaymentManager.getPrice(_subscription));
			menuItemSubscription.Tag = _subscription;
			menuItemSubscription.Click += menuItemSubscription_Click;
			return menuItemSubscription;
		}

		// Help

		private void HelpManager_NewChatItemsCountChanged() {
			updateNewChatMessageMenu();
		}

		private void updateNewChatMessageMenu() {
			// The envelope item stays visible while any new chat item is unread and collapses at
			// zero.
			if (App.getHelpManager.getNewChatItemsCount > 0) {
				menuItemNewChatMessage.Visibility = Visibility.Visible;
			} else {
				menuItemNewChatMessage.Visibility = Visibility.Collapsed;
			}
		}

		// Connection

		private void ConnectionManager_ConnectionStateChanged() {
			updateConnectionState();
		}

		private void ConnectionStatisticManager_StatisticUpdated() {
			updateConnectionStatistic();
		}

		private void ConnectionManager_ConnectionProgressChanged(int _percents) {
			updateConnectionProgress(_percents);
		}

		private void updateConnectionState() {
			// Green background with white text marks only the connected state, and the progress
			// bar shows only while connecting; a state not listed here leaves the footer as it
			// was.
			switch (App.getConnectionManager.getConnectionState) {
				case ConnectionState.DISCONNECTED:
					textConnectionState.Text = Lang.current.disconnected;
					textConnectionState.Foreground = DefaultBrushes.black;
					progerssBarConnectionProgress.Visibility = Visibility.Hidden;
					footerGreen.Visibility = Visibility.Hidden;
					break;
				case ConnectionState.CONNECTING:
					textConnectionState.Text = Lang.current.connecting;
					textConnectionState.Foreground = DefaultBrushes.black;
					progerssBarConnectionProgress.Visibility = Visibility.Visible;
					footerGreen.Visibility = Visibility.Hidden;
					break;
				case ConnectionState.CONNECTED:
					textConnectionState.Text = Lang.current.connected;
					textConnectionState.Foreground = DefaultBrushes.white;
					progerssBarConnectionProgress.Visibility = Visibility.Hidden;
					footerGreen.Visibility = Visibility.Visible;
					// Fills in the duration and traffic right away instead of waiting for the next
					// statistics event.
					updateConnectionStatistic();
					break;
				case ConnectionState.DISCONNECTING:
					textConnectionState.Text = Lang.current.disconnecting;
					textConnectionState.Foreground = DefaultBrushes.black;
					progerssBarConnectionProgress.Visibility = Visibility.Hidden;
					footerGreen.Visibility = Visibility.Hidden;
					break;
			}
		}

		private void updateConnectionStatistic() {
			ConnectionStatisticManager statistic = App.getConnectionStatisticManager;
			textConnectionDuratuion.Text = statistic.getConnectionDuration;
			// Byte figures are divided by 1024 and grouped with the space separator, so 2048000
			// bytes received reads "2 000 Kb"; this replaces the click hint set in OnLocalized.
			footer.ToolTip = string.Format("IN: {0} ({1})\n{2}: {3}\n\nOUT: {4} ({5})\n{6}: {7}",
				(statistic.receiveRate / 1024).ToString("#,###,###0 Kb/s", format),
				(statistic.maxReceiveRate / 1024).ToString("#,###,###0 Kb/s", format),
				Lang.current.received,
				(statistic.bytesReceived / 1024).ToString("#,###,###0 Kb", format),
				(statistic.sendRate / 1024).ToString("#,###,###0 Kb/s", format),
				(statistic.maxSendRate / 1024).ToString("#,###,###0 Kb/s", format),
				Lang.current.sent,
				(statistic.bytesSent / 1024).ToString("#,###,###0 Kb", format));
		}

		// Connection Progress

		private void updateConnectionProgress(int _percents) {
			// The bar is defined in XAML with a range from 0 to 100, which matches the percent
			// value.
			progerssBarConnectionProgress.Value = _percents;

			// Taskbar progress is set only when the Windows 7 flag is on; 0 clears the taskbar
			// indicator, and 40 shows 40 of 100.
			if (App.IS_WINDOWS_7) {
				if (_percents == 0) {
					TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.NoProgress, this);
				} else {
					TaskbarManager.Instance.SetProgressValue(_percents, 100, this);
				}
			}
		}

		// Static

		public static void openSingleInstanceSimple() {
			// Same as openSingleInstance, but it discards the returned window.
			openSingleInstance();
		}

		public static MainWindow openSingleInstance() {
			if (instance == null) {
				// Builds the window only when none is open; otherwise the open one is reused.
				instance = new MainWindow();
			}

			// Every call replaces the current page with a new main page, even when the window
			// already exists.
			instance.switchPage(new MainPage(instance));
			instance.Show();
			instance.Activate();

			return instance;
		}

		public static void openOrClose() {
			// Acts as a toggle: it opens the window when none is open and closes it otherwise, and
			// closing clears the field through OnClosing.
			if (instance == null) {
				openSingleInstance();
			} else {
				instance.Close();
			}
		}

		// Localize

		protected override void OnLocalized() {
			menuItemSettings.Header = Lang.current.settings;
			menuItemSelectCountry.Header = Lang.current.select_country_or_server;
			menuItemConnectionDetails.Header = Lang.current.connection_details;
			menuItemCloseApplication.Header = Lang.current.close_application;
			menuItemPayments.Header = Lang.current.payment;
			// The payment items build their text from the current language when they are created,
			// so they must be rebuilt.
			updatePaymentMenu();
			menuItemHelp.Header = Lang.current.help;
			menuItemTechsupport.Header = Lang.current.technical_support;
			menuItemManuals.Header = Lang.current.manuals_on_site;
			menuItemCheckForUpdates.Header = Lang.current.check_for_updates;
			menuItemAbout.Header = Lang.current.about;
			// While connected, updateConnectionState below replaces this hint with the traffic
			// figures at once.
			footer.ToolTip = Lang.current.click_to_see_connection_details;
			updateConnectionState();
		}
	}
}
