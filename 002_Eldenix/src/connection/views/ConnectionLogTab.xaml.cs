/*
 * Shows connection log entries in a rich text box, one line per item, scrolling to the end only
 * while the auto-scroll toggle is checked. The toggle state is cached in a field at construction
 * and on every click, so load and each append read the field rather than the button. Clearing
 * empties both the shown text and the stored log.
 */
using Eldenix.log;
using Eldenix.views;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Eldenix.connection.views
{
    public partial class ConnectionLogTab : BaseUserControl
    {
        private bool isAllwaysScroll;

        public ConnectionLogTab()
        {
            InitializeComponent();

            // Takes the toggle's starting state from the XAML so auto-scroll matches the button
            // before any click; .Value requires IsChecked to be non-null there.
            isAllwaysScroll = toggleButtonAutoScroll.IsChecked.Value;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Scrolling on load moves the view to the end of any text appended before the control
            // was loaded.
            scrollConnectionLogToEndIfAlwaysScroll();
        }

        public void Log_NewConnectionLogItem(log.models.ConnectionLogItem _connectionLogItem)
        {
            addConnectionLogItem(_connectionLogItem);
        }

        private void toggleButtonAutoScroll_Click(object sender, RoutedEventArgs e)
        {
            isAllwaysScroll = toggleButtonAutoScroll.IsChecked.Value;

            scrollConnectionLogToEndIfAlwaysScroll();
        }

        private void buttonClearConnectionLog_Click(object sender, RoutedEventArgs e)
        {
            richTextBoxConnectionLog.Document.Blocks.Clear();

            Log.clearConnectionLog();
        }

        protected override void OnLocalized()
        {
            buttonClearConnectionLog.Content = Eldenix.utils.Lang.current.clear;
            toggleButtonAutoScroll.Content = Eldenix.utils.Lang.current.auto_scroll;
        }

        public void addConnectionLogItem(log.models.ConnectionLogItem _connectionLogItem)
        {
            // Each item becomes its simple string form followed by a line break, so entries never
            // share a line.
            richTextBoxConnectionLog.AppendText(_connectionLogItem.ToSimpleString());
            richTextBoxConnectionLog.AppendText(Environment.NewLine);

            scrollConnectionLogToEndIfAlwaysScroll();
        }

        private void scrollConnectionLogToEndIfAlwaysScroll()
        {
            if (isAllwaysScroll)
            {
                richTextBoxConnectionLog.ScrollToEnd();
            }
        }
    }
}
