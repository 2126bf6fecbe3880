/*
 * Yes/no prompt asking to run a support command or, when a report is passed, to upload a log whose
 * text sits in a collapsible read-only box.
 */
using System.Windows;
using Eldenix.Utils;

namespace Eldenix.Techsupport.Views {
    public partial class CommandDialog : BaseWindow {

        public CommandDialog(string _command, string _report) {
            this.InitializeComponent();
            this.Title = Lang.current.command_dialog_title;
            // A null or empty report collapses the expander and uses the plain command prompt.
            if (string.IsNullOrEmpty(_report)) {
                this.expander.Visibility = Visibility.Collapsed;
                this.text_header.Text = string.Format(Lang.current.ask_to_process_command, _command);
            } else {
                this.text_header.Text = string.Format(Lang.current.ask_to_upload_log, _command);
                this.txt_report.Text = _report;
            }
        }

        private void btn_yes_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes a dialog shown with ShowDialog and returns this value.
            this.DialogResult = true;
        }

        private void btn_no_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }
    }
}
