/*
 * Shows the tray icon with its four-command menu and keeps its picture, tooltip and labels in step
 * with the connection state and the language. Until ProgInited is called, timerInit cycles the
 * loading frames and state events are ignored. After that, connector_eState sets a fixed
 * disconnected or connected icon, or runs timer through the connecting frames. Both timers step
 * the same iconIndex.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using System.Drawing;

namespace Eldenix.Utils {
  /// <summary>
  /// Tray icon and context menu. The constructor subscribes to App.eLang, Connector.eState and
  /// App.connector.eMayConnect, and Dispose unsubscribes from them and stops the blink timers.
  /// </summary>
  public sealed class Taskbar : System.IDisposable {
    /// <summary>
    /// Each animation frame lasts 100 ms, so a three-frame cycle repeats every 300 ms.
    /// </summary>
    private const int BLINK_INTERVAL = 100;

    private const int TIMEOUT_ERROR = 30;
    private const int TIMEOUT_INFORMATION = 5;
    private const int TIMEOUT_WARNING = 5;

    private const int CMI_CONNECT_INDEX = 0;
    private const int CMI_MAIN_INDEX = 1;
    private const int CMI_SITE_INDEX = 2;
    /// <summary>
    /// Exit is at index 4, not 3, because the separator added between site and exit takes index 3.
    /// </summary>
    private const int CMI_EXIT_INDEX = 4;

    /// <summary>
    /// These are the item Names used to route clicks; the visible Text is localized and is replaced
    /// by ApplyLang.
    /// </summary>
    private const string CMI_CONNECT = "connect";
    private const string CMI_MAIN = "main";
    private const string CMI_SITE = "site";
    private const string CMI_EXIT = "exit";

    private DispatcherTimer timer;
    private DispatcherTimer timerInit;

    private NotifyIcon icon;
    private ContextMenuStrip menu;
    /// <summary>
    /// Frame counter shared by both tick handlers. It only takes the values 0, 1 and 2, so the
    /// connecting animation resumes from wherever the loading one stopped.
    /// </summary>
    private int iconIndex;

    /// <summary>
    /// Set once by ProgInited; until then, connection state events are ignored so that the loading
    /// animation keeps running.
    /// </summary>
    private bool isInited;

    public Taskbar() {
      timer = new DispatcherTimer();
      timer.Interval = TimeSpan.FromMilliseconds(BLINK_INTERVAL);
      timer.Tick += timer_Tick;

      timerInit = new DispatcherTimer();
      timerInit.Interval = TimeSpan.FromMilliseconds(BLINK_INTERVAL);
      timerInit.Tick += timerInit_Tick;

      icon = new NotifyIcon();
      icon.Icon = Properties.Resources.tb_loading_0;
      timerInit.Start();

      // Reads App.lang and App.connector, so both must already be set when a Taskbar is
      // constructed.
      refreshToolTip();

      icon.ContextMenuStrip = new ContextMenuStrip();

      menu = icon.ContextMenuStrip;
      menu.Items.Add(CMI_CONNECT);
      menu.Items[CMI_CONNECT_INDEX].Name = CMI_CONNECT;
      // The connect item stays disabled until eMayConnect reports true.
      menu.Items[CMI_CONNECT_INDEX].Enabled = false;

      Font newFont = new Font(menu.Items[CMI_CONNECT_INDEX].Font, System.Drawing.FontStyle.Bold);
      menu.Items[CMI_CONNECT_INDEX].Font = newFont;

      menu.Items.Add(CMI_MAIN);
      menu.Items[CMI_MAIN_INDEX].Name = CMI_MAIN;

      menu.Items.Add(CMI_SITE);
      menu.Items[CMI_SITE_INDEX].Name = CMI_SITE;

      menu.Items.Add(new ToolStripSeparator());

      menu.Items.Add(CMI_EXIT);
      menu.Items[CMI_EXIT_INDEX].Name = CMI_EXIT;

      menu.Opening += ContextMenuStrip_Opening;
      menu.ItemClicked += ContextMenuStrip_ItemClicked;

      icon.MouseClick += icon_MouseClick;

      App.eLang += ApplyLang;

      // Must come after the items are created above, because ApplyLang writes items 0 to 4 by
      // index.
      ApplyLang();

      Eldenix.Connection.Connector.eState += connector_eState;
      App.connector.eMayConnect += connector_eMayConnect;
    } // Ctor

    private void timer_Tick(object sender, EventArgs e) {
      switch (iconIndex) {
        case 0: icon.Icon = Properties.Resources.tb_connecting_0; break;
        case 1: icon.Icon = Properties.Resources.tb_connecting_1; break;
        case 2: icon.Icon = Properties.Resources.tb_connecting_2; break;
      }

      // Example: when the index is 2, frame 2 is shown and the index wraps to 0 for the next tick.
      iconIndex = (iconIndex + 1) % 3;
    }

    private void timerInit_Tick(object sender, EventArgs e) {
      switch (iconIndex) {
        case 0: icon.Icon = Properties.Resources.tb_loading_0; break;
        case 1: icon.Icon = Properties.Resources.tb_loading_1; break;
        case 2: icon.Icon = Properties.Resources.tb_loading_2; break;
      }

      iconIndex = (iconIndex + 1) % 3;
    }

    private void connector_eState(Connection.State _state) {
      if (!isInited)
        return;

      switch (_state) {
        case Connection.State.disconnected:
          timer.Stop();
          icon.Icon = Properties.Resources.tb_disconnected;
          break;

        case Connection.State.connecting:
          // Only starts the timer; the first connecting frame appears on the next tick, 100 ms
          // later.
          timer.Start();
          break;

        case Connection.State.connected:
          timer.Stop();
          icon.Icon = Properties.Resources.tb_connected;
          break;
      }

      refreshToolTip();
    }

    private void connector_eMayConnect(bool _value) {
      menu.Items[CMI_CONNECT_INDEX].Enabled = _value;
    }

    private void ContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
      // Recomputed each time the menu opens, because connector_eState updates the icon and tooltip
      // but not this label.
      menu.Items[CMI_CONNECT_INDEX].Text = getConnectStr();
      menu.Items[CMI_MAIN_INDEX].Enabled = (System.Windows.Application.Current as App).gotMain;
    }

    private void ContextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
      // Switching on Name keeps routing independent of the language; the connect item keeps one
      // name whether it reads connect or disconnect.
      switch (e.ClickedItem.Name) {
        case CMI_CONNECT: App.connector.connect(); break;
        case CMI_MAIN: (System.Windows.Application.Current as App).showMainWin(true); break;
        case CMI_SITE: App.gotoSite(); break;
        case CMI_EXIT: App.closeApp(); break;
      }
    }

    private void icon_MouseClick(object sender, MouseEventArgs e) {
      // Right clicks are left to the context menu; any other button opens the main window.
      if (e.Button == System.Windows.Forms.MouseButtons.Right)
        return;

      (System.Windows.Application.Current as App).showMainWin(false);
    }

    private void ApplyLang() {
      Lang l = App.lang;

      menu.Items[CMI_CONNECT_INDEX].Text = getConnectStr();
      menu.Items[CMI_MAIN_INDEX].Text = l.open_main_win;
      menu.Items[CMI_SITE_INDEX].Text = l.goto_site;
      menu.Items[CMI_EXIT_INDEX].Text = l.close_app;

      refreshToolTip();
    }

    private string getConnectStr() {
      // Connecting and connected both count as not disconnected, so the label also reads
      // disconnect while a connection attempt is in progress.
      if (App.connector.getState != Connection.State.disconnected)
        return App.lang.disconnect;
      else
        return App.lang.connect;
    }

    public void Dispose() {
      // Connector.eState and App.eLang are static, so without these removals they would keep
      // calling into this instance after its icon is disposed.
      App.eLang -= ApplyLang;
      Eldenix.Connection.Connector.eState -= connector_eState;
      App.connector.eMayConnect -= connector_eMayConnect;
      timer.Stop();
      timerInit.Stop();

      // Disposing the NotifyIcon removes it from the notification area.
      icon.Dispose();
    }

    public void Show() {
      // The icon stays hidden after construction until this is called.
      icon.Visible = true;
    }

    public void ProgInited() {
      // Repeat calls return here, so the forced disconnected state below is applied only once.
      if (isInited)
        return;

      isInited = true;
      timerInit.Stop();

      // Runs the normal handler with disconnected to replace the last loading frame; the tooltip
      // still reflects the connector's actual state.
      connector_eState(Connection.State.disconnected);
    }

    private void refreshToolTip() {
      var toolTip = new System.Text.StringBuilder();
      var l = App.lang;

      toolTip.Append("Eldenix").Append(" ").AppendLine(App.VerName);

      // Connecting and connected add the connector's country name in parentheses on the second
      // line, for example "connected (name)" under the version line.
      switch (App.connector.getState) {
        case Connection.State.disconnected: toolTip.Append(l.disconnected); break;
        case Connection.State.connecting: toolTip.Append(l.connecting).Append(" (").Append(App.connector.getCountry.getName()).Append(")"); break;
        case Connection.State.connected: toolTip.Append(l.connected).Append(" (").Append(App.connector.getCountry.getName()).Append(")"); break;
      }

      icon.Text = toolTip.ToString();
    }
  } // Taskbar
} // Ns
