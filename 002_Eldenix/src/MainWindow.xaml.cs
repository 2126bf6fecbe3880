/*
 * Code-behind for the main window, which has three tabs: connection, payment and settings. The
 * constructor subscribes to events from App.api, App.connector, App.chat and App, and uninit
 * removes those same handlers. Most refresh methods send a request through an r* call and show a
 * wait indicator; the matching event handler later hides the indicator and rebuilds the list
 * views. The connection state, the remaining-time countdown in availableSeconds and the payment
 * selection are shared fields that these handlers read and update. The payment flow ends by
 * filling an HTML template and opening it from a temporary file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Eldenix.Connection;
using Eldenix.Logs;
using Eldenix.Models;
using Eldenix.Utils;
using Eldenix.Views;

namespace Eldenix
{
	public partial class MainWindow : BaseWindow
	{
		/// <summary>
		/// Text colours for the time display: the darker brush while tSeconds runs, the lighter one
		/// while it is stopped, chosen in refreshTimer.
		/// </summary>
		private Brush timerEnabled = (Brush)new BrushConverter().ConvertFrom("#4d4d4d");
		private Brush timerDisabled = (Brush)new BrushConverter().ConvertFrom("#c7c7c7");

		/// <summary>
		/// The About window is reused while it is open; the SMS and coupon windows are closed and
		/// rebuilt each time they are requested.
		/// </summary>
		private AboutWindow aboutWin = null;
		private SmsWindow smsWin = null;
		private CouponWindow couponWin = null;

		/// <summary>
		/// Once this is true, showMsg does nothing, so after the user closes the banner it never
		/// comes back in this window's lifetime.
		/// </summary>
		private bool msgShowed = false;

		/// <summary>
		/// Toggles the support icon every 500 ms while the chat reports unread messages.
		/// </summary>
		private DispatcherTimer msgBlink = null;

		/// <summary>
		/// These values must match the order of the tab items in tc, because tc_SelectionChanged
		/// compares them with SelectedIndex.
		/// </summary>
		private const int INDEX_CONNECTION = 0;
		private const int INDEX_PAY = 1;
		private const int INDEX_SETTINGS = 2;

		//connection
		private bool isConInited = false;
		private DispatcherTimer tServerLoad = null;
		private DispatcherTimer tSeconds = null;
		/// <summary>
		/// Remaining time in seconds: set by api_eLmits, counted down by tSeconds_Tick and shown by
		/// updateTimeArea.
		/// </summary>
		private int availableSeconds = 0;
		/// <summary>
		/// When true, the countdown only runs while connected (see refreshTimer).
		/// </summary>
		private bool isFree = false;
		/// <summary>
		/// Filled from the connector in connector_eList and turned into list views by
		/// afterRefreshServers.
		/// </summary>
		private List<Country> countryList = null;

		//pay
		private bool isPayInited = false;
		private List<Duration> durationList = null;
		private List<Paysys> paysysList = null;
		/// <summary>
		/// Pairs used to replace %KEY% placeholders in payment templates.
		/// </summary>
		private Dictionary<string, string> payvarDic = null;
		/// <summary>
		/// Set by selectDuration and cleared by backPay; selectPaysystem does nothing while it is
		/// null.
		/// </summary>
		private Duration selectedDuration = null;

		#region main

		/// <summary>
		/// Every handler subscribed here is removed in uninit; keep both lists in step when adding
		/// events. Connector.eState is subscribed through the type rather than the App.connector
		/// instance.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();

			//Taskbar
			App.taskbar.ProgInited();

			//api
			App.api.eDurations += api_eDurations;
			App.api.eHour += api_eHour;
			App.api.eIp += api_eIp;
			App.api.eLimits += api_eLmits;
			App.api.eNeedAuth += api_eNeedAuth;
			App.api.ePaysys += api_ePaysys;
			App.api.ePayvars += api_ePayvars;
			App.api.eServersload += api_eServersload;
			App.api.eError += api_eError;

			//app
			Connector.eState += connector_eState;
			App.connector.eList += connector_eList;
			App.connector.eMayConnect += connector_eMayConnect;
			App.connector.eCountryChanged += updateServerArea;
			App.eInternet += App_eInternet;

			App.chat.eState += chat_eState;
			App.chat.eMsg += chat_eMsg;

			msgBlink = new DispatcherTimer();
			msgBlink.Interval = TimeSpan.FromMilliseconds(500);
			// The lambda captures this local, so it keeps its value between ticks and makes the
			// icon alternate between the message image and no image.
			bool msgIconShown = false;
			msgBlink.Tick += (d, e) =>
			{
				img_support_state.Source = msgIconShown ? null : Fun.loadResImg("main/chat_msg.png");
				msgIconShown = !msgIconShown;
			};
		}

		private void tc_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selections in lists and combo boxes inside the tabs bubble up to here too.
			if (e.OriginalSource != tc) return;
			// The connection and payment tabs are built lazily on their first selection; switching
			// tabs also sends the other tabs back to their first page.
			switch (tc.SelectedIndex)
			{
				case INDEX_CONNECTION:
					if (!isConInited)
					{
						initCon();
					}
					// Limits are requested again every time the connection tab is shown.
					refreshLimits();
					// Returns the payment tab to the duration list and clears selectedDuration, so
					// an old payment-system page is not shown later.
					backPay();
					break;
				case INDEX_PAY:
					if (!isPayInited)
					{
						initPay();
					}
					backCon();
					break;
				case INDEX_SETTINGS:
					backCon();
					backPay();
					prepareSettings();
					break;
			}
		}

		//register
		private void btn_msg_reg_Click(object sender, RoutedEventArgs e)
		{
			(Application.Current as App).register();
		}

		//hide
		private void msg_close_MouseDown(object sender, MouseButtonEventArgs e)
		{
			hideMsg();
		}

		//site
		private void grd_site_MouseDown(object sender, MouseButtonEventArgs e)
		{
			App.gotoSite();
		}

		//about
		private void btn_about_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// WPF cannot show a window again after it has been closed, so a new window is created
			// in that case.
			if (aboutWin == null || aboutWin.IsClosed)
			{
				aboutWin = new AboutWindow();
			}
			aboutWin.Show();
		}

		//chat
		private void btn_support_MouseDown(object sender, MouseButtonEventArgs e)
		{
			App.chat.showChat();
		}

		//connector
		private void connector_eState(State _state)
		{
			// Maps the connector state to the connection panel; both end states re-request the
			// time and the location.
			switch (_state)
			{
				case State.disconnected:
					refreshTimer();
					refreshIp();
					con_grb_server.IsEnabled = true;
					con_text_state.Text = l.disconnected;
					con_text_state.Foreground = App.red;
					con_img_shield.Visibility = Visibility.Visible;
					con_img_shield.Source = Fun.loadResImg("main/disconnected.png");
					con_wait_shield.Visibility = Visibility.Hidden;
					con_btn_con.Content = l.connect;
					break;
				case State.connecting:
					con_grb_server.IsEnabled = false;
					con_text_state.Text = l.connecting;
					con_text_state.Foreground = App.blue;
					con_img_shield.Visibility = Visibility.Hidden;
					con_wait_shield.Visibility = Visibility.Visible;
					// While connecting, the button reads "disconnect", and con_btn_con_Click
					// disconnects in any state other than disconnected, so a click cancels the
					// attempt.
					con_btn_con.Content = l.disconnect;
					break;
				case State.connected:
					refreshTimer();
					refreshIp();
					// Durations are reloaded only if the payment tab has been built.
					if (isPayInited)
					{
						refreshDurations();
					}
					con_text_state.Text = l.connected;
					con_text_state.Foreground = App.green;
					con_img_shield.Visibility = Visibility.Visible;
					con_img_shield.Source = Fun.loadResImg("main/connected.png");
					con_wait_shield.Visibility = Visibility.Hidden;
					break;
			}
			// A missing internet connection replaces whatever state text the switch set.
			if (!App.gotInternet)
			{
				con_text_state.Foreground = App.red;
				con_text_state.Text = l.err_noinet;
			}
		}

		private void connector_eList()
		{
			// api_eServersload only updates views that exist, so the load figures are applied to
			// the list that afterRefreshServers builds.
			countryList = App.connector.getCountries();
			App.api.rServersload();
			afterRefreshServers();
		}

		private void connector_eMayConnect(bool _value)
		{
			con_btn_con.IsEnabled = _value;
		}

		private void App_eInternet()
		{
			// When the connection comes back, both the connection and payment data are requested
			// again.
			if (App.gotInternet)
			{
				refreshCon();
				refreshPay();
			}
			else
			{
				con_text_state.Foreground = App.red;
				con_text_state.Text = l.err_noinet;
			}
		}

		private void chat_eState(bool _value)
		{
			// Unread messages take priority: the icon blinks, and it stops only when a state event
			// arrives with nothing unread.
			if (App.chat.GotUnreaded)
			{
				msgBlink.Start();
			}
			else
			{
				msgBlink.Stop();
				if (_value)
				{
					img_support_state.Source = Fun.loadResImg("main/chat_online.png");
				}
				else
				{
					img_support_state.Source = Fun.loadResImg("main/chat_offline.png");
				}
			}
		}

		private void chat_eMsg(string _nick, string _msg)
		{
			if (App.chat.GotUnreaded)
			{
				msgBlink.Start();
			}
		}

		#endregion main

		/// <summary>
		/// Closing is cancelled and the window is only hidden, so its handlers and timers keep
		/// running.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			Hide();
			e.Cancel = true;
		}

		/// <summary>
		/// Sets every visible text from the current language; it also renders the time, the server
		/// area and the connection state again, because they contain localized strings.
		/// </summary>
		protected override void ApplyLang()
		{
			//top
			txt_msg.Text = l.msg_register;
			btn_msg_reg.Content = l.register;

			grd_site.ToolTip = l.click_to_go_to_site;

			//settings
			ti_con.Header = l.con_header;

			//time
			con_grb_time.Header = l.time_left;
			con_grb_time.ToolTip = l.click_to_refresh;
			updateTimeArea();
			//location
			con_grb_location.Header = l.your_location;
			con_grb_location.ToolTip = l.click_to_refresh;
			con_text_country.Text = l.country;
			con_text_city.Text = l.city;

			//current server
			con_grb_server.Header = l.selected_country;
			updateServerArea();
			con_btn_server.Content = l.change;

			//con
			connector_eState(App.connector.getState);

			//select server
			con_grb_select_server.Header = l.select_connection_country;
			con_btn_back.Content = l.back;
			con_btn_refresh.ToolTip = l.refresh;

			//pay
			ti_pay.Header = l.pay_header;

			//durations
			pay_grb_duration.Header = l.select_duration;
			pay_grb_selected_duration.Header = l.selected_duration;
			pay_grb_paysys.Header = l.select_paysys;
			pay_btn_back.Content = l.back;

			//set
			ti_set.Header = l.settings_header;

			//account
			set_grb_account.Header = l.your_account;
			set_text_login.Text = l.username;
			set_btn_changeacc.Content = l.change_account;
			set_btn_changepass.Content = l.change_password;
			set_btn_register.Content = l.register;

			//lang
			set_grb_lang.Header = l.language;

			//options
			set_grb_options.Header = l.options;
			set_chk_autorun.Content = l.autorun;
			set_chk_autoupdate.Content = l.autoupdate;
			set_chk_autoconnect.Content = l.autoconnect;

			//other
			btn_support.Text = l.techsupport;

		}

		/// <summary>
		/// Removes every handler subscribed in the constructor.
		/// </summary>
		public void uninit()
		{
			//api
			App.api.eDurations -= api_eDurations;
			App.api.eHour -= api_eHour;
			App.api.eIp -= api_eIp;
			App.api.eLimits -= api_eLmits;
			App.api.eNeedAuth -= api_eNeedAuth;
			App.api.ePaysys -= api_ePaysys;
			App.api.ePayvars -= api_ePayvars;
			App.api.eServersload -= api_eServersload;
			App.api.eError -= api_eError;

			//connector
			Connector.eState -= connector_eState;
			App.connector.eList -= connector_eList;
			App.connector.eMayConnect -= connector_eMayConnect;
			App.connector.eCountryChanged -= updateServerArea;

			App.chat.eState -= chat_eState;
			App.chat.eMsg -= chat_eMsg;
			App.eInternet -= App_eInternet;
		}

		#region msg

		/// <summary>
		/// Makes the window 60 px taller to fit the registration banner.
		/// </summary>
		private void showMsg()
		{
			if (!msgShowed)
			{
				msgShowed = true;
				this.Height = 460;
				sp_msg.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Returns the window to its normal height.
		/// </summary>
		private void hideMsg()
		{
			this.Height = 400;
			sp_msg.Visibility = Visibility.Collapsed;
		}

		#endregion msg

		#region connection

		private void con_grb_time_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// refreshLimits disables this grid until the reply arrives, so clicks while a request
			// is pending are ignored.
			if (con_grd_time.IsEnabled)
			{
				refreshLimits();
			}
		}

		private void con_grb_location_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (con_grd_location.IsEnabled)
			{
				refreshIp();
			}
		}

		private void con_btn_server_Click(object sender, RoutedEventArgs e)
		{
			// Swaps the main connection panel for the country picker; backCon swaps them back.
			grd_con.Visibility = Visibility.Collapsed;
			grd_select_server.Visibility = Visibility.Visible;
		}

		private void con_btn_back_Click(object sender, RoutedEventArgs e)
		{
			backCon();
		}

		private void con_btn_refresh_Click(object sender, RoutedEventArgs e)
		{
			refreshServers();
		}

		private void con_btn_con_Click(object sender, RoutedEventArgs e)
		{
			// Acts as a toggle: any state other than disconnected, connecting included, leads to a
			// disconnect.
			if (App.connector.getState != State.disconnected)
			{
				App.connector.disconnect();
			}
			else
			{
				App.connector.connect();
			}
		}

		#endregion connection

		#region api

		private void api_eIp(string _ip, string _country, string _city, bool _isVPN)
		{
			con_wait_location.Visibility = Visibility.Hidden;
			con_grd_location.Visibility = Visibility.Visible;

			// Flag resources are looked up by the upper-case code (for example "de" becomes "DE");
			// if none is found, the previous flag stays.
			BitmapImage flag = Fun.loadResFlag(_country.ToUpper());
			if (flag != null)
			{
				con_img_flag.Source = flag;
			}
			con_txt_ip.Text = _ip;
			con_txt_country.Text = Fun.getCountryName(_country);
			con_txt_city.Text = _city;
		}

		private void api_eLmits(int _time, bool _isFree)
		{
			con_grd_time.Visibility = Visibility.Visible;
			con_wait_time.Visibility = Visibility.Hidden;
			con_grd_time.IsEnabled = true;
			isFree = _isFree;
			availableSeconds = _time;
			// Only a positive amount clears NoTime and re-enables the server button, which
			// tSeconds_Tick turned off when time ran out. Zero leaves both as they were.
			if (availableSeconds > 0)
			{
				App.connector.NoTime = false;
				con_btn_server.IsEnabled = true;
			}
			updateTimeArea();
			refreshTimer();
		}

		private void api_eNeedAuth()
		{
			showMsg();
		}

		private void api_eServersload(Dictionary<string, int> _dic)
		{
			// Loads that arrive before any country views exist are dropped.
			if (con_lb_countries.Items.Count == 0)
			{
				return;
			}
			// Each code is matched against the list views; codes that have no view are ignored,
			// and the search stops at the first match.
			foreach (KeyValuePair<string, int> pair in _dic)
			{
				for (int i = 0; i < con_lb_countries.Items.Count; i++)
				{
					CountryView cv = con_lb_countries.Items[i] as CountryView;
					if (cv != null && cv.model.code == pair.Key)
					{
						cv.updateLoad(pair.Value);
						break;
					}
				}
			}
		}

		private void api_eError(int _value)
		{
			// Only a failed connection to the server is shown to the user; other error codes are
			// ignored here.
			if (_value == Api.ERR_CONNECTION_FAILED)
			{
				con_text_state.Foreground = App.red;
				con_text_state.Text = l.err_server;
			}
		}

		#endregion api

		#region con

		/// <summary>
		/// Runs once. tSeconds is created but not started here; refreshTimer starts it after limits
		/// or a state change arrive. Server loads are requested again every 10 minutes.
		/// </summary>
		private void initCon()
		{
			isConInited = true;
			tSeconds = new DispatcherTimer();
			tSeconds.Interval = TimeSpan.FromSeconds(1);
			tSeconds.Tick += tSeconds_Tick;
			tServerLoad = new DispatcherTimer();
			tServerLoad.Interval = TimeSpan.FromMinutes(10);
			tServerLoad.Tick += tServerLoad_Tick;
			tServerLoad.Start();
			refreshLimits();
			refreshIp();
			refreshServers();
		}

		private void tServerLoad_Tick(object sender, EventArgs e)
		{
			App.api.rServersload();
		}

		private void refreshCon()
		{
			refreshLimits();
			refreshIp();
			refreshServers();
		}

		private void backCon()
		{
			grd_con.Visibility = Visibility.Visible;
			grd_select_server.Visibility = Visibility.Collapsed;
		}

		private void tSeconds_Tick(object sender, EventArgs e)
		{
			// Example: at 1 the tick shows 00:00:00; the next tick finds 0, disconnects, marks the
			// connector as out of time and stops counting.
			if (availableSeconds == 0)
			{
				App.connector.disconnect();
				App.connector.NoTime = true;
				tSeconds.Stop();
				con_btn_server.IsEnabled = false;
			}
			else
			{
				availableSeconds--;
				updateTimeArea();
			}
		}

		private void updateTimeArea()
		{
			// Example: 93784 s gives 4 s and 1563 min, then 26 h and 3 min, then 1 day and 2 h, so
			// the display reads "02:03:04" with one day shown separately.
			int seconds = availableSeconds % 60;
			int minutes = availableSeconds / 60;
			int hours = minutes / 60;
			int days = hours / 24;
			minutes = minutes % 60;
			hours = hours % 24;
			var sb = new StringBuilder();
			if (hours < 10)
			{
				sb.Append('0');
			}
			sb.Append(hours).Append(':');
			if (minutes < 10)
			{
				sb.Append('0');
			}
			sb.Append(minutes).Append(':');
			if (seconds < 10)
			{
				sb.Append('0');
			}
			sb.Append(seconds);

			con_txt_days.Text = TimeLocalize.getTime(days, TimeLocalize.TimeUnits.Day);
			con_txt_time.Text = sb.ToString();
		}

		private void refreshLimits()
		{
			// The time grid stays hidden and disabled until api_eLmits restores it.
			App.api.rLimits();
			con_grd_time.Visibility = Visibility.Hidden;
			con_wait_time.Visibility = Visibility.Visible;
			con_grd_time.IsEnabled = false;
		}

		private void refreshIp()
		{
			App.api.rIp();
			con_grd_location.Visibility = Visibility.Hidden;
			con_wait_location.Visibility = Visibility.Visible;
		}

		private void refreshServers()
		{
			// Both buttons are disabled while the list reloads. afterRefreshServers enables
			// refresh again, and connect depends on connector_eMayConnect.
			App.connector.refreshSubscribes();
			con_wait_servers.Visibility = Visibility.Visible;
			con_lb_countries.Visibility = Visibility.Hidden;

			con_btn_refresh.IsEnabled = false;
			con_btn_con.IsEnabled = false;
		}

		private void afterRefreshServers()
		{
			// Old views are unhooked and disposed before the list is cleared, so discarded views
			// no longer call selectCountry.
			for (int i = 0; i < con_lb_countries.Items.Count; i++)
			{
				object item = con_lb_countries.Items[i];
				if (item is CountryView)
				{
					(item as CountryView).eClick -= selectCountry;
					(item as CountryView).Dispose();
				}
				else if (item is CountryLockView)
				{
					(item as CountryLockView).Dispose();
				}
			}
			con_lb_countries.Items.Clear();
			foreach (Country country in countryList)
			{
				// A country with sid "-2" gets a locked view with no click handler, so it cannot
				// be selected.
				if (country.sid == "-2")
				{
					var view = new CountryLockView(country);
					con_lb_countries.Items.Add(view);
				}
				else
				{
					var view = new CountryView(country);
					view.eClick += selectCountry;
					con_lb_countries.Items.Add(view);
				}
			}
			con_wait_servers.Visibility = Visibility.Hidden;
			con_lb_countries.Visibility = Visibility.Visible;
			con_btn_refresh.IsEnabled = true;

			updateServerArea();
		}

		private void refreshTimer()
		{
			// Paid time always counts down. Free time counts only while connected, and a free
			// timer is left as it is during connecting. The colour then follows whether the timer
			// runs.
			if (!isFree)
			{
				tSeconds.Start();
			}
			else
			{
				if (App.connector.getState == State.disconnected)
				{
					tSeconds.Stop();
				}
				else if (App.connector.getState == State.connected)
				{
					tSeconds.Start();
				}
			}
			if (tSeconds.IsEnabled)
			{
				con_txt_days.Foreground = timerEnabled;
				con_txt_time.Foreground = timerEnabled;
			}
			else
			{
				con_txt_days.Foreground = timerDisabled;
				con_txt_time.Foreground = timerDisabled;
			}
		}

		private void selectCountry(Object _value)
		{
			// Changes the country, returns to the main connection panel and shows the new choice.
			Country country = _value as Country;
			App.connector.changeCountry(country);
			backCon();
			updateServerArea();
		}

		/// <summary>
		/// Also called directly by the connector's eCountryChanged event.
		/// </summary>
		private void updateServerArea()
		{
			Country country = App.connector.getCountry;
			con_img_server.Source = country.getFlag();
			con_txt_server.Text = country.getName();
		}

		#endregion con

		#region pay

		private void pay_btn_back_Click(object sender, RoutedEventArgs e)
		{
			backPay();
		}

		private void api_eDurations(List<Duration> _list)
		{
			// afterRefreshDurations keeps the old list if the new one is null.
			durationList = _list;
			afterRefreshDurations();
		}

		private void api_eHour(bool _success)
		{
			// After a free-hour request, a success reloads the time and the servers; the duration
			// list is reloaded in either case.
			if (_success)
			{
				refreshLimits();
				refreshServers();
			}
			refreshDurations();
		}

		private void api_ePaysys(List<Paysys> _list)
		{
			// This handler and api_ePayvars both call afterRefreshPaysysPayvars, which waits until
			// both values are present, so the one that arrives second builds the list.
			paysysList = _list;
			afterRefreshPaysysPayvars();
		}

		private void api_ePayvars(Dictionary<string, string> _dic)
		{
			payvarDic = _dic;
			afterRefreshPaysysPayvars();
		}

		private void initPay()
		{
			isPayInited = true;
			refreshDurations();
			refreshPaysysPayvars();
		}

		private void refreshPay()
		{
			// Called when internet access returns; it requests both the durations and the payment
			// systems.
			refreshDurations();
			refreshPaysysPayvars();
		}

		private void backPay()
		{
			pay_grd_duration.Visibility = Visibility.Visible;
			pay_grd_paysys.Visibility = Visibility.Collapsed;
			selectedDuration = null;
		}

		/// <summary>
		/// The list is hidden behind a wait indicator until api_eDurations delivers.
		/// </summary>
		private void refreshDurations()
		{
			App.api.rDurations();
			pay_lb_durations.Visibility = Visibility.Hidden;
			pay_wait_durations.Visibility = Visibility.Visible;
		}

		private void afterRefreshDurations()
		{
			pay_lb_durations.Visibility = Visibility.Visible;
			pay_wait_durations.Visibility = Visibility.Hidden;
			if (durationList == null)
			{
				return;
			}
			// Each old item is unhooked from the handler that matches its type, then disposed
			// through its BaseUserControl base.
			for (int j = 0; j < pay_lb_durations.Items.Count; j++)
			{
				var item = pay_lb_durations.Items[j];
				if (item is DurationView)
					((DurationView)item).eClick -= selectDuration;
				else if (item is DurationFreeView)
					((DurationFreeView)item).eClick -= selectFreeDuration;
				else if (item is DurationCoupon)
					((DurationCoupon)item).eClick -= selectCoupon;
				((BaseUserControl)item).Dispose();
			}
			pay_lb_durations.Items.Clear();
			// The coupon entry always comes first, then one view for each duration; free durations
			// request an hour, and paid ones open the payment-system page.
			var dc = new DurationCoupon();
			dc.eClick += selectCoupon;
			pay_lb_durations.Items.Add(dc);
			foreach (Duration duration in durationList)
			{
				if (duration.isFree)
				{
					var view = new DurationFreeView(duration);
					view.eClick += selectFreeDuration;
					pay_lb_durations.Items.Add(view);
				}
				else
				{
					var view = new DurationView(duration);
					view.eClick += selectDuration;
					pay_lb_durations.Items.Add(view);
				}
			}
		}

		private void selectDuration(Object _value)
		{
			Duration duration = _value as Duration;
			pay_grd_duration.Visibility = Visibility.Collapsed;
			pay_grd_paysys.Visibility = Visibility.Visible;
			pay_txt_duration.Text = duration.getValue();
			pay_txt_price.Text = duration.getPrice();
			selectedDuration = duration;
		}

		private void selectFreeDuration(Object _value)
		{
			App.api.rHour();
		}

		private void selectCoupon(Object _value)
		{
			showCouponWin();
		}

		private void refreshPaysysPayvars()
		{
			// Only the payment systems are requested here; the wait indicator goes away once both
			// paysysList and payvarDic are set.
			App.api.rPaysys();
			pay_wait_paysys.Visibility = Visibility.Visible;
		}

		private void afterRefreshPaysysPayvars()
		{
			if (paysysList == null || payvarDic == null)
			{
				return;
			}
			pay_wait_paysys.Visibility = Visibility.Hidden;
			if (paysysList == null)
			{
				return;
			}
			// Old payment views are unhooked and disposed before new ones are added.
			foreach (PaysysView pv in pay_lb_paysys.Items)
			{
				pv.eClick -= selectPaysystem;
				pv.Dispose();
			}
			pay_lb_paysys.Items.Clear();
			foreach (Paysys ps in paysysList)
			{
				var psview = new PaysysView(ps);
				psview.eClick += selectPaysystem;
				pay_lb_paysys.Items.Add(psview);
			}
		}

		private void selectPaysystem(Object _value)
		{
			Paysys ps = _value as Paysys;
			if (ps == null)
			{
				return;
			}
			if (selectedDuration == null)
			{
				return;
			}
			// The "sms" code opens the SMS window with the chosen duration instead of a template.
			if (ps.code == "sms")
			{
				showSmsWin(selectedDuration);
				backPay();
				return;
			}
			//other
			String template = Fun.loadTemplate(ps.tpl);
			if (template == null)
			{
				return;
			}
			if (payvarDic == null)
			{
				return;
			}

			// A decimal comma becomes a dot, so "4,99" is inserted as "4.99".
			String price = selectedDuration.price.Replace(',', '.');
			template = template.Replace("%SUM%", price);
			template = template.Replace("%LONG%", selectedDuration.value);
			template = template.Replace("%USERNAME%", App.settings.login);
			// Server-provided pairs are applied after the fixed placeholders, each key wrapped in
			// percent signs.
			foreach (KeyValuePair<string, string> pair in payvarDic)
			{
				template = template.Replace("%" + pair.Key + "%", pair.Value);
			}
			try
			{
				// A random 5-character prefix keeps pages written in quick succession from sharing
				// a file name in the temp folder.
				String filename = Fun.generateId(5) + "_" + ps.tpl + ".htm";
				String filePath = System.IO.Path.Combine(Paths.Temp, filename);
				System.IO.File.WriteAllText(filePath, template);
				Process.Start(filePath);
				// Deletion waits 30 s so that whatever Process.Start opened has time to read the
				// file.
				deleteFileAfterDelay(filePath, 30000);
			}
			catch (Exception e)
			{
				Log.e("Main.selectPaysystem", "Exception", e);
			}
			// Whether writing and opening succeed or fail, the payment tab returns to the duration
			// list.
			backPay();
		}

		private void showSmsWin(Duration _duration)
		{
			// Any open SMS window is closed so that only one exists, showing the duration just
			// chosen.
			if (smsWin != null && !smsWin.IsClosed)
			{
				smsWin.Close();
			}
			smsWin = new SmsWindow(_duration);
			smsWin.Show();
			smsWin.Activate();
		}

		private void showCouponWin()
		{
			// Same replacement as for the SMS window: at most one coupon window at a time.
			if (couponWin != null && !couponWin.IsClosed)
			{
				couponWin.Close();
			}
			couponWin = new CouponWindow();
			couponWin.Show();
			couponWin.Activate();
		}

		//timer
		private void deleteFileAfterDelay(string _filename, int _delay)
		{
			// A one-shot timer that stops itself on its first tick; errors while deleting are
			// ignored.
			DispatcherTimer timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromMilliseconds(_delay);
			timer.Tick += (d, e) =>
			{
				timer.Stop();
				try
				{
					System.IO.File.Delete(_filename);
				}
				catch
				{ }
			};
			timer.Start();
		}

		#endregion pay

		#region settings

		private void set_txt_GotFocus(object sender, RoutedEventArgs e)
		{
			// Selects the whole content when a settings text or password field gets focus.
			if (sender is TextBox)
			{
				(sender as TextBox).SelectAll();
			}
			else if (sender is PasswordBox)
			{
				(sender as PasswordBox).SelectAll();
			}
		}

		private void set_btn_changeacc_Click(object sender, RoutedEventArgs e)
		{
			(Application.Current as App).logout();
		}

		private void set_btn_changepass_Click(object sender, RoutedEventArgs e)
		{
			new ChangePasswordWindow().ShowDialog();
		}

		private void set_cmb_lang_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The handler also runs when prepareSettings sets SelectedItem; then the value matches
			// the stored language and it returns early.
			String newlang = (set_cmb_lang.SelectedItem as ComboBoxItem).Tag.ToString();
			if (App.settings.lang == newlang || App.lang.lang_code == newlang)
			{
				return;
			}
			App.settings.lang = newlang;
			App.changeLang(newlang);
		}

		private void set_chk_autorun_Click(object sender, RoutedEventArgs e)
		{
			// If the checkbox already matches the stored setting, there is nothing to do.
			if (set_chk_autorun.IsChecked == App.settings.autorun && set_chk_autorun.IsChecked.HasValue)
			{
				return;
			}
			App.settings.autorun = set_chk_autorun.IsChecked.Value;
			try
			{
				if (App.settings.autorun)
				{
					// Adds a value to the current user's Run key with the assembly path plus "
					// /s", so the program starts at logon.
					Microsoft.Win32.Registry.SetValue(
						"HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Run",
						"Eldenix", GetType().Assembly.Location + " /s");
				}
				else
				{
					Microsoft.Win32.RegistryKey key =
						Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
							"Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
					// The false argument means no error is raised if the value is missing.
					key.DeleteValue("Eldenix", false);
					key.Close();
				}
			}
			catch (Exception ex)
			{
				// Registry errors are logged; the new setting stays stored either way.
				Log.e("MainWindow.set_chk_autorun_Click", "Exception", ex);
			}
		}

		private void set_chk_autoupdate_Click(object sender, RoutedEventArgs e)
		{
			if (set_chk_autoupdate.IsChecked == App.settings.autoupdate && set_chk_autoupdate.IsChecked.HasValue)
			{
				return;
			}
			App.settings.autoupdate = set_chk_autoupdate.IsChecked.Value;
			if (App.settings.autoupdate)
			{
				// Turning auto-update on triggers a version check right away.
				App.api.rVersion();
			}
		}

		private void set_chk_autoconnect_Click(object sender, RoutedEventArgs e)
		{
			if (set_chk_autoconnect.IsChecked == App.settings.autoconnect && set_chk_autoconnect.IsChecked.HasValue)
			{
				return;
			}
			App.settings.autoconnect = set_chk_autoconnect.IsChecked.Value;
		}

		/// <summary>
		/// Loads the controls from App.settings. Setting IsChecked from code does not raise Click,
		/// so the option handlers do not run here.
		/// </summary>
		private void prepareSettings()
		{
			var s = App.settings;

			set_txt_login.Text = s.login;

			//lang
			foreach (ComboBoxItem cbi in set_cmb_lang.Items)
			{
				if (cbi.Tag.ToString() == s.lang)
				{
					set_cmb_lang.SelectedItem = cbi;
					break;
				}
			}
			//options
			set_chk_autorun.IsChecked = s.autorun;
			set_chk_autoupdate.IsChecked = s.autoupdate;
			set_chk_autoconnect.IsChecked = s.autoconnect;

			//if free
			if (s.login.Contains("@eldenix"))
			{
				set_text_login.Visibility = Visibility.Collapsed;
				set_txt_login.Visibility = Visibility.Collapsed;
				set_btn_changepass.Visibility = Visibility.Collapsed;
				set_btn_register.Visibility = Visibility.Visible;
			}
			else
			{
				set_text_login.Visibility = Visibility.Visible;
				set_txt_login.Visibility = Visibility.Visible;
				set_btn_changepass.Visibility = Visibility.Visible;
				set_btn_register.Visibility = Visibility.Collapsed;
			}
		}

		#endregion settings
	}
}
