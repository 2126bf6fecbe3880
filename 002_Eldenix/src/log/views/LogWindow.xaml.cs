/*
 * Shows three live logs from the Log class: connection lines as plain text, and errors and service
 * requests as list entries. It also shows the connection manager's current ability state. Opening
 * the window replays every stored item, and new items then arrive through Log events that stay
 * subscribed until the window closes. One auto-scroll flag, taken from the toggle button, decides
 * whether each addition, tab switch or toggle click scrolls the affected log to its last entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Eldenix.Properties;
using Eldenix;
using Eldenix.log;
using Eldenix.log.models;
using Eldenix.utils;
using Eldenix.views;

namespace Eldenix.log.views {
	/// <summary>
	/// Interaction logic for LogWindow.xaml
	/// </summary>
	public partial class LogWindow : BaseWindow {

		/// <summary>
		/// openSingleInstance reuses this window; OnClosing clears it so the next call builds a
		/// fresh window that replays the stored logs.
		/// </summary>
		static LogWindow instance = null;
		bool isAllwaysScroll;

		public LogWindow () {

			InitializeComponent();

			// This is read before the replay below so the initial items already scroll to the end
			// when the toggle starts checked.
			isAllwaysScroll = toggleButtonAutoScroll.IsChecked.Value;

			Log.NewConnectionLogItem += Log_NewConnectionLogItem;
			Log.NewErrorLogItem += Log_NewErrorLogItem;
			Log.NewApiLogItem += Log_NewApiLogItem;
			App.getConnectionManager.ConnectionAbilityChanged += ConnectionManager_ConnectionAbilityChanged;
			
			// Stored items are copied into the controls once here; later items come only through
			// the events subscribed above.
			foreach (ConnectionLogItem connectionLogItem in Log.getConnectionLogItems) {
				addConnectionLogItem(connectionLogItem);
			}
			foreach (LogItem errorLogItem in Log.getErrorLogItems) {
				addErrorLogItem(errorLogItem);
			}
			foreach (ApiLogItem apiLogItem in Log.getApiLogItems) {
				addApiLogItem(apiLogItem);
			}

			textConnectionAbility.Text = App.getConnectionManager.getConnectionAbility.ToString();
		}

		protected override void OnClosing (System.ComponentModel.CancelEventArgs e) {
			instance = null;
			Log.NewConnectionLogItem -= Log_NewConnectionLogItem;
			Log.NewErrorLogItem -= Log_NewErrorLogItem;
			Log.NewApiLogItem -= Log_NewApiLogItem;
			App.getConnectionManager.ConnectionAbilityChanged -= ConnectionManager_ConnectionAbilityChanged;
		}

		void Log_NewConnectionLogItem (ConnectionLogItem _connectionLogItem) {
			addConnectionLogItem(_connectionLogItem);
		}
		void Log_NewErrorLogItem (LogItem _logItem) {
			addErrorLogItem(_logItem);
		}
		void Log_NewApiLogItem (ApiLogItem _apiLogItem) {
			addApiLogItem(_apiLogItem);
		}

		void ConnectionManager_ConnectionAbilityChanged () {
			textConnectionAbility.Text = App.getConnectionManager.getConnectionAbility.ToString();
		}

		void menuItemOpenWorkDirectory_Click (object sender, RoutedEventArgs e) {
			Paths.openPathIgnoringErrors(Paths.WORK_DIR);
		}

		/// <summary>
		/// Applies auto-scroll again to the log on the tab just shown.
		/// </summary>
		void tabControl_SelectionChanged (object sender, SelectionChangedEventArgs e) {
			TabItem tabItem = (TabItem)tabControl.SelectedItem;
			if (tabItem != null) {
				switch (tabItem.Name) {
					case "tabItemConnectionLog":
						scrollConnectionLogToEndIfAlwaysScroll();
						break;
					case "tabItemErrorLog":
						scrollErrorLogToEndIfAlwaysScroll();
						break;
					case "tabItemApiLog":
						scrollApiLogToEndIfAlwaysScroll();
						break;
				}
			}
		}

		/// <summary>
		/// The stored connection log is cleared too, so a reopened window does not replay the
		/// cleared lines.
		/// </summary>
		void buttonClearConnectionLog_Click (object sender, RoutedEventArgs e) {
			richTextBoxConnectionLog.Document.Blocks.Clear();
			Log.clearConnectionLog();
		}

		void buttonOpenErrorsLogFile_Click (object sender, RoutedEventArgs e) {
			Paths.openPathIgnoringErrors(Paths.LOG_FILE);
		}

		/// <summary>
		/// Turning auto-scroll on moves all three logs to their end at once.
		/// </summary>
		void toggleButtonAutoScroll_Click (object sender, RoutedEventArgs e) {
			isAllwaysScroll = toggleButtonAutoScroll.IsChecked.Value;
			scrollConnectionLogToEndIfAlwaysScroll();
			scrollErrorLogToEndIfAlwaysScroll();
			scrollApiLogToEndIfAlwaysScroll();
		}

		public static void openSingleInstance () {
			if (instance == null) {
				instance = new LogWindow();
			}
			instance.Show();
			instance.Activate();
		}

		void addConnectionLogItem (ConnectionLogItem _connectionLogItem) {
			richTextBoxConnectionLog.AppendText(_connectionLogItem.ToSimpleString());
			richTextBoxConnectionLog.AppendText(Environment.NewLine);
			scrollConnectionLogToEndIfAlwaysScroll();
		}

		void scrollConnectionLogToEndIfAlwaysScroll () {
			if (isAllwaysScroll) {
				richTextBoxConnectionLog.ScrollToEnd();
			}
		}

		void addErrorLogItem (LogItem _errorLogItem) {
			listViewErrors.Items.Add(_errorLogItem);
			scrollErrorLogToEndIfAlwaysScroll();
		}

		/// <summary>
		/// The count check keeps Items[Count - 1] from indexing an empty list.
		/// </summary>
		void scrollErrorLogToEndIfAlwaysScroll () {
			if (isAllwaysScroll && listViewErrors.Items.Count > 0) {
				listViewErrors.ScrollIntoView(listViewErrors.Items[listViewErrors.Items.Count - 1]);
			}	
		}

		void addApiLogItem (ApiLogItem _apiLogItem) {
			listViewApiLog.Items.Add(_apiLogItem);
			scrollApiLogToEndIfAlwaysScroll();
		}

		void scrollApiLogToEndIfAlwaysScroll () {
			if (isAllwaysScroll && listViewApiLog.Items.Count > 0) {
				listViewApiLog.ScrollIntoView(listViewApiLog.Items[listViewApiLog.Items.Count - 1]);
			}
		}

	}
}
