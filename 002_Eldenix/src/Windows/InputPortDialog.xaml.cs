/*
 * Modal dialog asking for an outgoing port. OK and Cancel set DialogResult to true or false, which
 * closes the dialog and becomes the value that ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

using Eldenix.utils;
using Eldenix.views;

namespace Eldenix.Windows {
	public partial class InputPortDialog : BaseWindow {

		public InputPortDialog(string _title) {
			InitializeComponent();
			Title = _title;
			text.Text = Lang.current.specify_out_port;
			btn_cancel.Content = Lang.current.cancel;
		}

		private void btn_ok_Click(object sender, RoutedEventArgs e) {
			DialogResult = true;
		}

		private void btn_cancel_Click(object sender, RoutedEventArgs e) {
			DialogResult = false;
		}
	}
}
