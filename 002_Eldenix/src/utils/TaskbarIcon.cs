/*
 * Manages the notification-area icon: the static constructor builds the icon, its animation timer
 * and its context menu, and the first localize call already runs the state and country handlers.
 * onAuthorize attaches the menu and subscribes to mouse, balloon and Connector events, and
 * onUnauthorize undoes that and restores the loading icon. Connection state sets the icon image,
 * tooltip and connect item text. While connecting, the timer cycles three frames. Refreshed
 * countries fill the "connect to" submenu, with the selection checked and bold. showNotify shows a
 * balloon and keeps its click callback until the balloon closes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using Eldenix.Utils;
using Eldenix.Windows;
using Eldenix.Properties;
using Eldenix.RPC;
using Eldenix.Connection;
using Eldenix.Connection.Models;
using Eldenix.Preferences;

namespace Eldenix.Utils {

	/// <summary>
	/// <b>TaskbarIcon</b>
	/// </summary>
	public static class TaskbarIcon {

		/// <summary>
		/// Milliseconds between animation frames; with three frames one full cycle takes 300 ms.
		/// </summary>
		private const int BLINK_INTERVAL = 100;

		/// <summary>Время отображения подсказки при том, что ошибка в программе</summary>
		private const int TIMEOUT_ERROR = 30000;
		/// <summary>Время отображения подсказки с информацией</summary>
		private const int TIMEOUT_INFORMATION = 5000;
		/// <summary>Время отображения подсказки с предупреждением</summary>
		private const int TIMEOUT_WARNING = 5000;

		/// <summary>Иконка в трее</summary>
		private static NotifyIcon icon;
		/// <summary>Всплывающая подсказка</summary>
		private static SimpleHandler onBalloonTipClicked;

		/// <summary>Таймер, отвечает за смену картинки в свойстве icon</summary>
		private static DispatcherTimer timer;

		/// <summary>Текущий индекс иконки в анимации подключения</summary>
		private static int iconIndex;

		/// <summary>
		/// Set by onAuthorize so repeated calls do not subscribe handlers twice; cleared by
		/// onUnauthorize.
		/// </summary>
		private static bool hasAuthorized;

		private static ContextMenuStrip menu;
		private static ToolStripMenuItem mi_connect;
		private static ToolStripMenuItem mi_connect_to;
		private static ToolStripMenuItem mi_main;
		private static ToolStripMenuItem mi_settings;
		private static ToolStripMenuItem mi_exit;

		/// <summary>
		/// Disabled placeholder, not added to the menu here; connector_BeginRefreshCountries shows
		/// it alone in the submenu while countries refresh.
		/// </summary>
		private static ToolStripMenuItem mi_refreshing;
		/// <summary>
		/// Bold copy of the menu font, marking the connect item and the selected country.
		/// </summary>
		private static Font BOLD;

		private static readonly string[] STUFF = new string[] {
			"Calculation of the Universe length…",
			"Setting weather conditions…",
			"Producing heat…",
			"Searching life meaning…",
			"Coloring the sky…",
			"Initialization…"
		};

		/// <summary>
		/// Статический конструктор
		/// </summary>
		static TaskbarIcon() {
			// Создание иконки в трее
			icon = new NotifyIcon();
			icon.Visible = true;
			icon.Icon = Resources.tb_loading;
			// The tooltip text picks one line of STUFF at random.
			icon.Text = String.Format("{0} {1}\n{2}", App.NAME, App.VERSION_NAME, STUFF[new Random().Next(STUFF.Length)]);

			// Таймер для анимации иконки
			timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromMilliseconds(BLINK_INTERVAL);
			timer.Tick += timer_Tick;

			// Контестное меню в трее
			menu = new ContextMenuStrip();
			// Item images, taken from resources by country code, are scaled to 24 by 16 pixels.
			menu.ImageScalingSize = new Size(24, 16);
			menu.ItemClicked += menu_ItemClicked;

			BOLD = new Font(menu.Font, FontStyle.Bold);

			mi_connect = new ToolStripMenuItem();
			mi_connect.Font = BOLD;
			menu.Items.Add(mi_connect);
			mi_connect_to = new ToolStripMenuItem();
			mi_connect_to.DropDownItemClicked += mi_connect_to_DropDownItemClicked;
			menu.Items.Add(mi_connect_to);
			menu.Items.Add(new ToolStripSeparator());
			mi_main = new ToolStripMenuItem();
			menu.Items.Add(mi_main);
			mi_settings = new ToolStripMenuItem();
			menu.Items.Add(mi_settings);
			menu.Items.Add(new ToolStripSeparator());
			mi_exit = new ToolStripMenuItem();
			menu.Items.Add(mi_exit);

			// Has no Tag, so clicking it in the submenu is ignored by
			// mi_connect_to_DropDownItemClicked.
			mi_refreshing = new ToolStripMenuItem();
			mi_refreshing.Enabled = false;

			// localize runs at once too, so the state handler may replace the loading icon set
			// above with the current Connector state.
			Lang.LanguageChanged += localize;
			localize();
		}

		/// <summary>
		/// Уничтожает иконку в трее
		/// </summary>
		public static void destroy() {
			// The field is not nulled, so later calls reach the disposed object.
			if (icon != null) {
				icon.Dispose();
			}
		}

		/// <summary>Вызывается при потере авторизации</summary>
		public static void onUnauthorize() {
			hasAuthorized = false;
			// Removing a handler that was never added does nothing in C#, so this can run without
			// a prior onAuthorize.
			icon.MouseClick -= icon_MouseClick;
			icon.BalloonTipClicked -= icon_BalloonTipClicked;
			icon.BalloonTipClosed -= icon_BalloonTipClosed;

			Connector.ConnectionAbilityChanged -= connector_ConnectionAbilityChanged;
			Connector.ConnectionStateChanged -= Connector_ConnectionStateChanged;
			Connector.BeginRefreshCountries -= connector_BeginRefreshCountries;
			Connector.EndRefreshCountries -= connector_EndRefreshCountries;
			Connector.SelectCountryChanged -= connector_SelectCountryChanged;

			icon.ContextMenuStrip = null;
			// Stopped before the loading icon is set, so a pending tick cannot overwrite it with
			// an animation frame.
			timer.Stop();
			icon.Icon = Resources.tb_loading;
			icon.Text = String.Format("{0} {1}\n{2}", App.NAME, App.VERSION_NAME, Lang.current.initialization);
		}

		//==========================================================================================================
		// PRIVATE

		/// <summary>Вызывается при успешной авторизации</summary>
		public static void onAuthorize() {
			if (hasAuthorized) {
				return;
			}
			hasAuthorized = true;
			icon.MouseClick += icon_MouseClick;
			icon.BalloonTipClicked += icon_BalloonTipClicked;
			icon.BalloonTipClosed += icon_BalloonTipClosed;

			Connector.ConnectionAbilityChanged += connector_ConnectionAbilityChanged;
			Connector.ConnectionStateChanged += Connector_ConnectionStateChanged;
			Connector.BeginRefreshCountries += connector_BeginRefreshCountries;
			Connector.EndRefreshCountries += connector_EndRefreshCountries;
			Connector.SelectCountryChanged += connector_SelectCountryChanged;

			icon.ContextMenuStrip = menu;
			// The handler call below restarts the timer if the state is CONNECTING.
			timer.Stop();
			Connector_ConnectionStateChanged();
		}

		private static void icon_MouseClick(object sender, MouseEventArgs e) {
			// Right clicks are left to the ContextMenuStrip; any other button toggles the main
			// window.
			if (e.Button != MouseButtons.Right) {
				App.openCloseMainWindow();
			}
		}

		private static void icon_BalloonTipClicked(object sender, EventArgs e) {
			// Runs the callback stored by the latest showNotify.
			Invoker.Invoke(onBalloonTipClicked);
		}

		private static void icon_BalloonTipClosed(object sender, EventArgs e) {
			// Cleared on close so a later click cannot run an older notification's callback.
			onBalloonTipClicked = null;
		}

		private static void menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
			if (e.ClickedItem == mi_connect) {
				Connector.connectOrDisconnect();
			} else if (e.ClickedItem == mi_main) {
				App.openMainWindow();
			} else if (e.ClickedItem == mi_settings) {
				App.openPreferencesWindow();
			} else if (e.ClickedItem == mi_exit && System.Windows.Application.Current != null) {
				System.Windows.Application.Current.Shutdown(0);
			}
		}

		private static void mi_connect_to_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e) {
			// Tag holds the Country set in connector_EndRefreshCountries; the placeholder has
			// none, so the cast gives null.
			Country country = e.ClickedItem.Tag as Country;
			if (country != null) {
				Connector.setCountry(country);
			}
		}

		private static void connector_ConnectionAbilityChanged() {
			// Any ability other than AVAILABLE disables both connect items.
			bool enabled = Connector.getConAbility == ConnectivityAbility.AVAILABLE;
			mi_connect.Enabled = enabled;
			mi_connect_to.Enabled = enabled;
		}

		private static void Connector_ConnectionStateChanged() {
			ConnectionState state = Connector.getState;
			// States not listed leave the icon, tooltip and menu unchanged.
			switch (state) {
				case ConnectionState.DISCONNECTED:
					timer.Stop();
					icon.Icon = Resources.tb_disconnected;
					// Assigned directly, without setIconText's truncation.
					icon.Text = String.Format("{0} ({1})", App.NAME, Lang.current.disconnected);

					mi_connect.Text = Lang.current.connect;

					return;
				case ConnectionState.CONNECTING:
					// No icon is set here; timer_Tick supplies the frames, the first after one
					// interval.
					timer.Start();
					// Country and server names can make this long, so setIconText truncates it.
					setIconText("{0} ({1})\n{2}, {3}", App.NAME, Lang.current.connecting, Connector.getConnectingCountry.getName, Connector.getConnectingServer.name);

					mi_connect.Text = Lang.current.disconnect;

					return;
				case ConnectionState.CONNECTED:
					timer.Stop();
					icon.Icon = Resources.tb_connected;
					setIconText("{0} ({1})\n{2}, {3}", App.NAME, Lang.current.connected, Connector.getConnectingCountry.getName, Connector.getConnectingServer.name);

					mi_connect.Text = Lang.current.disconnect;

					return;
			}
		}

		private static void connector_BeginRefreshCountries() {
			mi_connect_to.DropDown.Items.Clear();
			mi_connect_to.DropDown.Items.Add(mi_refreshing);
		}

		private static void connector_EndRefreshCountries() {
			// With no countries the submenu keeps its current items, such as the placeholder.
			if (Connector.getCountries == null) {
				return;
			}
			mi_connect_to.DropDown.Items.Clear();

			Country selectedCountry = Connector.getSelectedCountry;

			foreach (Country country in Connector.getCountries) {
				// UNAVAILABLE countries get no menu item.
				if (country.type != CountryTypes.UNAVAILABLE) {
					ToolStripMenuItem item = new ToolStripMenuItem();
					item.Name = country.code;
					item.Tag = country;

					bool isSelected = country == selectedCountry;
					item.Checked = isSelected;
					item.Font = isSelected ? BOLD : menu.Font;
					// ResourceManager.GetObject returns null for a missing name, so an unknown
					// code gives an item without an image.
					item.Image = (Bitmap)Resources.ResourceManager.GetObject(country.code);
					item.Text = country.getName;

					mi_connect_to.DropDown.Items.Add(item);
				}
			}
		}

		private static void connector_SelectCountryChanged(bool _isManual) {
			Country selectedCountry = Connector.getSelectedCountry;
			if (selectedCountry == null) {
				return;
			}

			// The connect item shows the selected country's image.
			mi_connect.Image = (Bitmap)Resources.ResourceManager.GetObject(selectedCountry.code);

			foreach (ToolStripMenuItem item in mi_connect_to.DropDown.Items) {
				// Tag is typed object, so this is reference equality: only the same Country
				// instance is marked.
				bool isSelected = item.Tag == selectedCountry;
				item.Checked = isSelected;
				item.Font = isSelected ? BOLD : menu.Font;
			}
		}

		private static void timer_Tick(object sender, EventArgs e) {
			// Frame order 0, 1, 2, then wraps; iconIndex is not reset on stop, so animation
			// resumes at the next frame.
			icon.Icon = iconIndex == 0 ? Resources.tb_connecting_0 : (iconIndex == 1 ? Resources.tb_connecting_1 : Resources.tb_connecting_2);
			iconIndex = (iconIndex + 1) % 3;
		}

		/// <summary>Устанавливает тексты для текущего языка</summary>
		private static void localize() {
			// Menu texts come first, then the handlers rebuild tooltip, connect text and country
			// names in the new language; selection is reapplied last over the rebuilt items.
			localizeMenu();
			Connector_ConnectionStateChanged();
			connector_EndRefreshCountries();
			connector_SelectCountryChanged(false);
		}

		private static void localizeMenu() {
			mi_connect_to.Text = Lang.current.connect_to;
			mi_main.Text = Lang.current.open_main_mindow;
			mi_settings.Text = Lang.current.settings;
			mi_exit.Text = Lang.current.close_application;
			mi_refreshing.Text = Lang.current.refreshing;
		}

		private static void setIconText(string format, params Object[] args) {
			string s = String.Format(format, args);
			// Keeps the first 63 characters; for example, a 70-character text loses its last 7.
			if (s.Length > 63) {
				icon.Text = s.Substring(0, 63);
			} else {
				icon.Text = s;
			}
		}

		//==========================================================================================================
		// PUBLIC

		/// <summary>
		/// Показывает всплывающую подсказку
		/// </summary>
		/// <param name="_msgType">Тип</param>
		/// <param name="_msgText">Текст</param>
		/// <param name="_force">Если true, подсказка будет показана, если даже в настройках запрещают это делать</param>
		/// <param name="_onBalloonTipClicked">Вызывается при клике на всплывающее сообщение</param>
		public static void showNotify(NotifyType _msgType, string _msgText, SimpleHandler _onBalloonTipClicked = null, bool _force = false) {
			// Skipped when notifications are off in preferences, unless _force is true.
			if (!Pref.showNotifications && !_force) {
				return;
			}

			// An unlisted type shows with timeout 0 and no icon.
			int timeout = 0;
			ToolTipIcon iconType = ToolTipIcon.None;
			switch (_msgType) {
				case NotifyType.INFO:
					timeout = TIMEOUT_INFORMATION;
					iconType = ToolTipIcon.Info;
					break;
				case NotifyType.WARNING:
					timeout = TIMEOUT_WARNING;
					iconType = ToolTipIcon.Warning;
					break;
				case NotifyType.ERROR:
					timeout = TIMEOUT_ERROR;
					iconType = ToolTipIcon.Error;
					break;
			}

			// Each call replaces the stored callback; passing null clears the previous one.
			onBalloonTipClicked = _onBalloonTipClicked;
			icon.ShowBalloonTip(timeout, App.NAME, _msgText, iconType);
		}
	}
}
