/*
 * Code-behind for the main window: the constructor subscribes to static events from Connector,
 * Payer, InternetStateWatcher and TechsupportController, and each handler redraws its part of the
 * window from the values Connector currently holds. OnClosing removes the same handlers. Most data
 * areas follow a begin/end pair: the begin method shows a blocker overlay while data is missing,
 * or calls the end method, which reads the data and fills the controls. The constructor calls
 * these once so the window matches state that was loaded before it opened. The show methods swap
 * between the connection, country-selection and forwardings panels.
 */
using Eldenix.Connection;
using Eldenix.Connection.Models;
using Eldenix.Connection.Views;
using Eldenix.Preferences;
using Eldenix.RPC.Models;
using Eldenix.RPC.Views;
using Eldenix.Techsupport;
using Eldenix.Utils;
using Eldenix.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Eldenix.Windows
{
	public partial class MainWindow : BaseWindow
	{
		public const string FREE_HOURS_LINK = "http://www.vpn-portal.example/index/get-free-hours/";
		public const string HELP_LINK = "http://www.vpn-portal.example/docs/how-to-use/";

		/// <summary>
		/// Toggles the chat message icon every 500 ms while there are unread messages; started and
		/// stopped by TechsupportController_UnreadedCountChanged and stopped in OnClosing.
		/// </summary>
		DispatcherTimer msgBlink;
		/// <summary>
		/// Set by endRefreshLimits to true when the time label is in hh:mm:ss mode; refreshTime
		/// compares it with the current seconds to notice when the day boundary is crossed and the
		/// layout must be redone.
		/// </summary>
		bool isShowingTimer;

		/// <summary>
		/// Zero width used to collapse column_add when the add-hour column should not take space.
		/// </summary>
		GridLength nullLength = new GridLength(0);

		public MainWindow()
			: base()
		{
			InitializeComponent();
			// These events are static, so they keep a reference to this window after it closes;
			// each subscription here needs its matching removal in OnClosing.
			Payer.eInitialized += refreshPayMenuItems;
			Connector.ConnectionStateChanged += refreshState;
			Connector.ConnectionAbilityChanged += refreshConAbility;
			Connector.BeginRefreshCountries += beginRefreshCountries;
			Connector.EndRefreshCountries += endRefreshCountries;
			Connector.SelectCountryChanged += Connector_SelectCountryChanged;
			Connector.eLimits += endRefreshLimits;
			Connector.eSecondTimer += refreshTime;
			Connector.eTimeOver += endRefreshLimits;
			Connector.eIP += endRefreshIp;
			Connector.BeginRefreshForwardings += Connector_BeginRefreshForwardings;
			Connector.EndRefreshForwardings += Connector_EndRefreshForwardings;
			InternetStateWatcher.InternetStateChanged += InternetStateWatcher_InternetState;
			TechsupportController.UnreadedCountChanged += TechsupportController_UnreadedCountChanged;
			msgBlink = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };
			// Local flag captured by the tick lambda; it starts false, so the first tick makes the
			// icon visible and each later tick flips it.
			bool msgBlinkVisible = false;
			msgBlink.Tick += (s, e) =>
				{
					if (msgBlinkVisible) img_chat_msg.Visibility = Visibility.Hidden;
					else img_chat_msg.Visibility = Visibility.Visible;
					msgBlinkVisible = !msgBlinkVisible;
				};
			// Only the starting state is set here; later changes arrive through
			// UnreadedCountChanged.
			if (TechsupportController.UnreadedCount == 0) mi_chat_message.Visibility = Visibility.Collapsed;
			// Initial sync: the false arguments make the begin methods read what Connector already
			// has instead of requesting a refresh.
			showConnection();
			beginRefreshLimits(false);
			beginRefreshIp(false);
			refreshState();
			refreshSelectedCountry();
			refreshConAbility();
			// A null list means countries are not loaded yet, so the blocker is shown and the list
			// is filled when EndRefreshCountries fires.
			if (Connector.getCountries == null) beginRefreshCountries();
			else endRefreshCountries();
			// The two sort items mirror the stored preference, so exactly one of them is checked.
			mi_sort_by_name.IsChecked = Pref.sortCountriesByName;
			mi_sort_by_priority.IsChecked = !Pref.sortCountriesByName;
		}

		/// <summary>
		/// Detaches every handler added in the constructor so the static events stop reaching this
		/// window, then stops the blink timer.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			Payer.eInitialized -= refreshPayMenuItems;
			Connector.ConnectionStateChanged -= refreshState;
			Connector.ConnectionAbilityChanged -= refreshConAbility;
			Connector.BeginRefreshCountries -= beginRefreshCountries;
			Connector.EndRefreshCountries -= endRefreshCountries;
			Connector.SelectCountryChanged -= Connector_SelectCountryChanged;
			Connector.eLimits -= endRefreshLimits;
			Connector.eSecondTimer -= refreshTime;
			Connector.eTimeOver -= endRefreshLimits;
			Connector.eIP -= endRefreshIp;
			Connector.BeginRefreshForwardings -= Connector_BeginRefreshForwardings;
			Connector.EndRefreshForwardings -= Connector_EndRefreshForwardings;
			InternetStateWatcher.InternetStateChanged -= InternetStateWatcher_InternetState;

			TechsupportController.UnreadedCountChanged -= TechsupportController_UnreadedCountChanged;
			msgBlink.Stop();
		}

		#region Menu

		void mi_settings_Click(object sender, RoutedEventArgs e)
		{
			App.openPreferencesWindow();
		}

		void mi_pay_Click(object sender, RoutedEventArgs e)
		{
			// Tag holds the subscription id that refreshPayMenuItems put on each generated item;
			// only those items use this handler.
			string _subID = (sender as MenuItem).Tag.ToString();
			App.openPay(_subID);
		}

		void mi_pay_coupon_Click(object sender, RoutedEventArgs e)
		{
			new CouponWindow() { Owner = this }.ShowDialog();
		}

		void mi_help_techsupport_Click(object sender, RoutedEventArgs e)
		{
			TechsupportController.openFaqWindow();
		}

		void mi_help_manuals_Click(object sender, RoutedEventArgs e)
		{
			// A failure to open the browser is swallowed, so the menu click does nothing in that
			// case.
			try { Process.Start(HELP_LINK); }
			catch { }
		}

		void mi_help_about_Click(object sender, RoutedEventArgs e)
		{
			App.openAbout();
		}

		#endregion

		#region Header

		void mi_chat_message_Click(object sender, RoutedEventArgs e)
		{
			TechsupportController.openChatWindow();
		}

		void btn_msg_reg_Click(object sender, RoutedEventArgs e)
		{
			(App.Current as App).register();
		}

		#endregion

		#region Connection

		void grd_site_MouseDown(object sender, MouseButtonEventArgs e)
		{
			App.openSite();
		}

		void grb_ip_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// While the blocker is shown (no location known yet), clicks do not request another
			// refresh.
			if (blocker_ip.Visibility != Visibility.Visible)
				beginRefreshIp(true);
		}

		void cmb_ip_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Ip _ip = cmb_ip.SelectedItem as Ip;
			// SelectionChanged also fires when endRefreshIp selects an item itself; comparing with
			// the current address keeps that from sending setIp again. The combo stays disabled
			// until endRefreshIp re-enables it.
			if (_ip == null || _ip.address == Connector.getIp) return;
			Connector.setIp(_ip.address);
			cmb_ip.IsEnabled = false;
		}

		void grb_server_MouseDown(object sender, MouseButtonEventArgs e)
		{
			showSelectCountry();
		}

		void btn_forwardings_Click(object sender, RoutedEventArgs e)
		{
			showForwardings();
		}

		void btn_selected_Click(object sender, RoutedEventArgs e)
		{
			showSelectCountry();
		}

		void btn_sort_countries_Click(object sender, RoutedEventArgs e)
		{
			popup_sort_countries.IsOpen = true;
		}

		void mi_sort_by_priority_Click(object sender, RoutedEventArgs e)
		{
			// Both sort handlers keep the two checks mutually exclusive and close the popup after
			// choosing.
			Connector.sortByPriority();
			mi_sort_by_name.IsChecked = false;
			mi_sort_by_priority.IsChecked = true;
			popup_sort_countries.IsOpen = false;
		}

		void mi_sort_by_name_Click(object sender, RoutedEventArgs e)
		{
			Connector.sortByName();
			mi_sort_by_name.IsChecked = true;
			mi_sort_by_priority.IsChecked = false;
			popup_sort_countries.IsOpen = false;
		}

		void btn_refresh_country_Click(object sender, RoutedEventArgs e)
		{
			Connector.refreshConnections();
		}

		void grb_time_MouseDown(object sender, MouseButtonEventArgs e)
		{
			beginRefreshLimits(true);
		}

		void btn_add_hour_Click(object sender, RoutedEventArgs e)
		{
			Connector.addHour();
			// Re-reads limits after spending an hour without forcing a server refresh.
			beginRefreshLimits(false);
		}

		void btn_buy_Click(object sender, RoutedEventArgs e)
		{
			App.openPay("");
		}

		void btn_get_hours_Click(object sender, RoutedEventArgs e)
		{
			// The stored username is appended directly to the link.
			Process.Start(FREE_HOURS_LINK + Pref.username);
		}

		void btn_back_country_Click(object sender, RoutedEventArgs e)
		{
			showConnection();
		}

		void btn_back_forwardings_Click(object sender, RoutedEventArgs e)
		{
			showConnection();
		}

		void btn_connect_Click(object sender, RoutedEventArgs e)
		{
			Connector.connectOrDisconnect();
		}

		/// <summary>
		/// When the internet comes back, refreshState repaints the real state; otherwise the state
		/// text is overridden in red.
		/// </summary>
		void InternetStateWatcher_InternetState()
		{
			if (InternetStateWatcher.IsInternetAvailable) refreshState();
			else
			{
				text_state.Foreground = DefaultBrushes.red;
				text_state.Text = Lang.current.no_connection_to_internet;
			}
		}

		#endregion

		#region Logic

		void TechsupportController_UnreadedCountChanged()
		{
			// The chat menu item and the blinking icon appear only while the unread count is above
			// zero.
			if (TechsupportController.UnreadedCount > 0)
			{
				msgBlink.Start();
				mi_chat_message.Visibility = Visibility.Visible;
			}
			else
			{
				msgBlink.Stop();
				mi_chat_message.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Called each second through eSecondTimer. Below Time.DAY it prints hh:mm:ss, e.g. 3725
		/// gives _s=5, _m=62, _h=1, then _m=2, so "01:02:05". At or above it prints whole days.
		/// </summary>
		void refreshTime()
		{
			int _sec = Connector.getAvailableSeconds;
			if (_sec >= Time.DAY)
			{
				// Calling endRefreshLimits on a mode change re-lays out the time group and add
				// column before the text is written.
				if (isShowingTimer) endRefreshLimits();
				text_time.Text = Time.toDays(_sec / Time.DAY);
			}
			else
			{
				if (!isShowingTimer) endRefreshLimits();
				int _s = _sec % 60;
				int _m = _sec / 60;
				int _h = _m / 60;
				_m %= 60;
				_h = _h % 24;
				text_time.Text = String.Format("{0:D2}:{1:D2}:{2:D2}", _h, _m, _s);
			}
		}

		/// <summary>
		/// Connector reports -1 while limits are not available; the buy group with its blocker is
		/// shown until eLimits or eTimeOver call endRefreshLimits.
		/// </summary>
		void beginRefreshLimits(bool _force)
		{
			if (_force) Connector.refreshLimits();
			if (Connector.getAvailableSeconds == -1)
			{
				grb_time.Visibility = Visibility.Hidden;
				grb_buy.Visibility = Visibility.Visible;
				blocker_time.Visibility = Visibility.Visible;
				btn_buy.Visibility = Visibility.Collapsed;
				column_add.Width = nullLength;
			}
			else
			{
				endRefreshLimits();
				refreshTime();
			}
		}

		/// <summary>
		/// Example: 0 seconds and 3 hours gives the buy group and buy button, a "+1/3" add button
		/// that is enabled, and no free-hours button; with more than Time.DAY seconds the add
		/// column shrinks to zero width.
		/// </summary>
		void endRefreshLimits()
		{
			blocker_time.Visibility = Visibility.Collapsed;
			bool hideTime = Connector.getAvailableSeconds > Time.DAY;
			isShowingTimer = !hideTime;
			bool visible = Connector.getAvailableSeconds > 0;
			int _count = Connector.getAvailableHours;
			grb_time.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
			grb_buy.Visibility = visible ? Visibility.Collapsed : Visibility.Visible;
			btn_buy.Visibility = visible ? Visibility.Collapsed : Visibility.Visible;
			column_add.Width = hideTime ? nullLength : GridLength.Auto;
			btn_add_hour.Content = "+1/" + _count;
			btn_add_hour.IsEnabled = _count > 0;

			// Exactly one of the add-hour and get-free-hours buttons is visible, chosen by whether
			// any hours remain.
			btn_add_hour.Visibility = _count > 0 ? Visibility.Visible : Visibility.Collapsed;
			btn_get_hours.Visibility = _count > 0 ? Visibility.Collapsed : Visibility.Visible;
		}

		void beginRefreshIp(bool _force)
		{
			if (_force) Connector.refreshIp();
			// A null country code means the location is unknown, so placeholder flag, dashes and a
			// zero address are shown under the blocker.
			if (Connector.getCountryCode == null)
			{
				grd_ip.Visibility = Visibility.Hidden;
				blocker_ip.Visibility = Visibility.Visible;
				img_country.Source = ResourceLoader.loadResFlag("NA");
				txt_country.Text = "-";
				txt_city.Text = "-";
				txt_ip.Visibility = Visibility.Visible;
				txt_ip.Text = "0.0.0.0";
				cmb_ip.Visibility = Visibility.Hidden;
			}
			else
			{
				endRefreshIp();
			}
		}

		/// <summary>
		/// Fills the location group from Connector's current country, city and address; called
		/// directly or through the eIP event.
		/// </summary>
		void endRefreshIp()
		{
			grd_ip.Visibility = Visibility.Visible;
			blocker_ip.Visibility = Visibility.Hidden;
			string _c = Connector.getCountryCode;
			string _city = Connector.getCity;
			string _ip = Connector.getIp;
			img_country.Source = ResourceLoader.loadResFlag(_c);
			txt_ip.Text = _ip;
			txt_country.Text = Country.decode(_c);
			txt_city.Text = _city;
			//showIps
			var _availableIps = Connector.getAvailableIps;
			// The combo replaces the plain address text only when there is more than one address
			// to choose from.
			if (_availableIps != null && _availableIps.Count > 1)
			{
				txt_ip.Visibility = Visibility.Collapsed;
				cmb_ip.Visibility = Visibility.Visible;
				cmb_ip.IsEnabled = true;
				cmb_ip.ItemsSource = _availableIps;
				// Selects the entry matching the current address; if none matches, index 0 is
				// selected, which raises cmb_ip_SelectionChanged and requests that address when it
				// differs from the current one.
				foreach (var _i in _availableIps)
				{
					if (_i.address == _ip)
					{
						cmb_ip.SelectedItem = _i;
						break;
					}
				}
				if (cmb_ip.SelectedIndex == -1)
					cmb_ip.SelectedIndex = 0;
			}
			else
			{
				txt_ip.Visibility = Visibility.Visible;
				cmb_ip.Visibility = Visibility.Hidden;
			}
		}

		void Connector_BeginRefreshForwardings()
		{
			// A null list means forwardings are not loaded; the blocker stays until
			// EndRefreshForwardings fires.
			if (Connector.getForwardings == null)
			{
				blocker_forwardings.Visibility = Visibility.Visible;
				lb_forwardings.Visibility = Visibility.Hidden;
			}
			else
				Connector_EndRefreshForwardings();
		}

		void Connector_EndRefreshForwardings()
		{
			// Rebuilds the list from scratch, so getForwardings must be non-null whenever this
			// runs.
			lb_forwardings.Items.Clear();
			foreach (var _fw in Connector.getForwardings)
			{
				var _item = new ForwardingIpView(_fw);
				lb_forwardings.Items.Add(_item);
			}
			blocker_forwardings.Visibility = Visibility.Hidden;
			lb_forwardings.Visibility = Visibility.Visible;
		}

		void Connector_SelectCountryChanged(bool _isManual)
		{
			refreshSelectedCountry();
			// Only a manual selection returns to the connection panel; other changes just update
			// the display.
			if (_isManual) showConnection();
		}

		void refreshSelectedCountry()
		{
			Country _c = Connector.getSelectedCountry;
			// With no selected country the previous display is left unchanged.
			if (_c == null) return;
			img_selected.Source = _c.getFlag;
			txt_selected_country.Text = _c.getName;
			// For the AUTO server no server name is shown, only the country.
			if (_c.getSelectedServer != Server.AUTO)
			{
				txt_selected_server.Visibility = Visibility.Visible;
				txt_selected_server.Text = _c.getSelectedServer.name;
			}
			else txt_selected_server.Visibility = Visibility.Collapsed;
			// Marks the matching row by reference comparison with the selected model and clears
			// all others.
			foreach (CountryView _cv in lb_countries.Items)
			{
				_cv.IsSelected = (_cv.model == _c);
			}
		}

		void refreshState()
		{
			// DISCONNECTING does not set the button text, so it keeps whatever label the previous
			// state left.
			switch (Connector.getState)
			{
				case ConnectionState.DISCONNECTED:
					text_state.Text = Lang.current.disconnected;
					text_state.Foreground = DefaultBrushes.black;
					brd_green.Visibility = Visibility.Hidden;
					btn_connect.Content = Lang.current.connect;
					lpb_state.Visibility = Visibility.Hidden;
					beginRefreshIp(false);
					break;
				case ConnectionState.CONNECTING:
					text_state.Text = Lang.current.connecting;
					text_state.Foreground = DefaultBrushes.black;
					brd_green.Visibility = Visibility.Hidden;
					btn_connect.Content = Lang.current.cancel;
					lpb_state.Visibility = Visibility.Visible;
					break;
				case ConnectionState.CONNECTED:
					text_state.Text = Lang.current.connected;
					text_state.Foreground = DefaultBrushes.white;
					brd_green.Visibility = Visibility.Visible;
					btn_connect.Content = Lang.current.disconnect;
					lpb_state.Visibility = Visibility.Hidden;
					beginRefreshIp(false);
					break;
				case ConnectionState.DISCONNECTING:
					text_state.Text = Lang.current.disconnecting;
					text_state.Foreground = DefaultBrushes.black;
					brd_green.Visibility = Visibility.Hidden;
					lpb_state.Visibility = Visibility.Visible;
					beginRefreshIp(false);
					break;
			}
			// Checked after the switch so the no-internet message wins over any connection state
			// text.
			if (!InternetStateWatcher.IsInternetAvailable)
			{
				text_state.Foreground = DefaultBrushes.red;
				text_state.Text = Lang.current.no_connection_to_internet;
			}
			refreshConAbility();
		}

		/// <summary>
		/// The connect button is enabled while disconnected only if Connector reports AVAILABLE,
		/// always disabled while disconnecting, and enabled otherwise so a connection can be
		/// cancelled or ended.
		/// </summary>
		void refreshConAbility()
		{
			ConnectionState _s = Connector.getState;
			ConnectivityAbility _ca = Connector.getConAbility;
			if (_s == ConnectionState.DISCONNECTED)
				btn_connect.IsEnabled = _ca == ConnectivityAbility.AVAILABLE;
			else if (_s == ConnectionState.DISCONNECTING) btn_connect.IsEnabled = false;
			else btn_connect.IsEnabled = true;
		}

		/// <summary>
		/// Hides the list and disables refresh until endRefreshCountries fills it again.
		/// </summary>
		void beginRefreshCountries()
		{
			blocker_countries.Visibility = Visibility.Visible;
			lb_countries.Visibility = Visibility.Hidden;
			btn_refresh_country.IsEnabled = false;
		}

		void endRefreshCountries()
		{
			lb_countries.Items.Clear();
			var countries = Connector.getCountries;
			CountryView _item;
			foreach (var _c in countries)
			{
				_item = new CountryView(_c);
				lb_countries.Items.Add(_item);
				// The currently selected country is marked while the rows are created.
				if (_c == Connector.getSelectedCountry) _item.IsSelected = true;
			}
			blocker_countries.Visibility = Visibility.Hidden;
			lb_countries.Visibility = Visibility.Visible;
			btn_refresh_country.IsEnabled = true;
		}

		#endregion

		/// <summary>
		/// After replacing the static texts, the refresh methods are re-run because they also write
		/// localized strings.
		/// </summary>
		protected override void Localize()
		{
			mi_settings.Header = Lang.current.settings;
			mi_pay.Header = Lang.current.payment;
			refreshPayMenuItems();
			mi_pay_coupon.Header = Lang.current.coupon_activation;
			mi_help.Header = Lang.current.help;
			mi_help_techsupport.Header = Lang.current.technical_support;
			mi_help_manuals.Header = Lang.current.manuals_on_site;
			mi_help_about.Header = Lang.current.about;

			grd_site.ToolTip = Lang.current.click_to_go_to_site;
			grb_time.Header = Lang.current.time_left;
			grb_time.ToolTip = Lang.current.click_to_refresh;
			grb_buy.Header = Lang.current.time_left;
			btn_buy.Content = Lang.current.buy;
			grb_hours.Header = Lang.current.hours_free;
			btn_get_hours.Content = Lang.current.get_free_hours;
			grb_location.Header = Lang.current.your_location;
			text_country.Text = Lang.current.country;
			text_city.Text = Lang.current.city;

			grb_server.Header = Lang.current.selected_country;
			grb_server.ToolTip = Lang.current.click_to_select_country;

			// Skipped at -1 because refreshTime would call endRefreshLimits and drop the blocker
			// layout set by beginRefreshLimits.
			if (Connector.getAvailableSeconds != -1) refreshTime();
			refreshSelectedCountry();
			refreshState();
			text_select_country.Text = Lang.current.select_country_or_server;
			mi_sort_by_name.Header = Lang.current.by_name;
			mi_sort_by_priority.Header = Lang.current.by_priority;
			btn_back_country.Content = Lang.current.back;
			btn_refresh_country.ToolTip = Lang.current.refresh;
			btn_sort_countries.ToolTip = Lang.current.sort;

			btn_back_forwardings.Content = Lang.current.back;
		}

		/// <summary>
		/// Everything before the last two entries of the pay menu is removed and rebuilt; inserting
		/// at index i keeps subscriptions in list order ahead of those fixed entries, or a disabled
		/// loading item is shown until Payer is initialized.
		/// </summary>
		void refreshPayMenuItems()
		{
			while (mi_pay.Items.Count > 2) mi_pay.Items.RemoveAt(0);
			if (Payer.hasInitialized)
			{
				List<Subscription> _items = Payer.getSubscriptions;
				for (int i = 0; i < _items.Count; i++)
				{
					var _s = _items[i];
					MenuItem _mi = new MenuItem();
					_mi.Header = string.Format("{0} ({1})", _s.ToString(), Payer.localize(_s));
					_mi.Tag = _s.id;
					_mi.Click += mi_pay_Click;
					mi_pay.Items.Insert(i, _mi);
				}
			}
			else mi_pay.Items.Insert(0, new MenuItem() { Header = Lang.current.loading, IsEnabled = false });
		}

		/// <summary>
		/// The connection panel is the only one that shows the header.
		/// </summary>
		void showConnection()
		{
			brd_header.Visibility = Visibility.Visible;
			grd_con.Visibility = Visibility.Visible;
			grd_select_country.Visibility = Visibility.Collapsed;
			grd_forwardings.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Hides the header and connection panel to show the country list.
		/// </summary>
		void showSelectCountry()
		{
			brd_header.Visibility = Visibility.Collapsed;
			grd_con.Visibility = Visibility.Collapsed;
			grd_select_country.Visibility = Visibility.Visible;
		}

		void showForwardings()
		{
			brd_header.Visibility = Visibility.Collapsed;
			grd_con.Visibility = Visibility.Collapsed;
			grd_select_country.Visibility = Visibility.Collapsed;
			grd_forwardings.Visibility = Visibility.Visible;
		}
	}
}
