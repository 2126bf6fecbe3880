using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

using Eldenix.Utils;

namespace Eldenix.Windows {
	public partial class InputPortDialog : BaseWindow {

		private readonly Regex DIGITS = new Regex("[0-9]+");

		public InputPortDialog() {
			InitializeComponent();
			Title = Lang.current.input_dialog;
			text.Text = Lang.current.input_port_number;
			btn_cancel.Content = Lang.current.cancel;
		}

		private void txt_PreviewTextInput(object sender, TextCompositionEventArgs e) {
			if (!DIGITS.IsMatch(e.Text)) e.Handled = true;
		}

		private void txt_TextChanged(object sender, TextChangedEventArgs e) {
			TextBox src = sender as TextBox;

			int val = 0;
			int.TryParse(src.Text, out val);
			if (val > 65535) val = 65535;

			src.Text = val.ToString();
			src.Select(src.Text.Length, 0);
		}

		private void btn_ok_Click(object sender, RoutedEventArgs e) {
			DialogResult = true;
		}

		private void btn_cancel_Click(object sender, RoutedEventArgs e) {
			DialogResult = false;
		}
	}
}
