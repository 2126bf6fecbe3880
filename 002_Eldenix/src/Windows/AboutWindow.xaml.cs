/*
 * Fills the about window with a localized title, headers and description, builds the version line
 * by formatting App.VERSION_NAME into the localized version string, and opens the site when the
 * link text is clicked.
 */
using Eldenix.Utils;
using System.Windows;
using System.Windows.Input;

namespace Eldenix.Windows {
	public partial class AboutWindow : BaseWindow {
		public AboutWindow() : base() {
			InitializeComponent();

			Title = Lang.current.about;

			text_version.Text = string.Format(Lang.current.version, App.VERSION_NAME);

			grb_description.Header = Lang.current.description;
			text_desc.Text = Lang.current.description_message;

			grb_support.Header = Lang.current.technical_support;
		}

		private void text_site_MouseDown(object sender, MouseButtonEventArgs e) {
			App.openSite();
		}
	}
}
