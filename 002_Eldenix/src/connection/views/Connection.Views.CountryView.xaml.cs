/*
 * Shows one country as a clickable tile with its flag and localized name, taken from the Country
 * model passed to the constructor and kept for the control's lifetime. A click on the tile passes
 * that model to Connector.setCountry. Countries of type UNAVAILABLE are disabled and dimmed, with
 * a lock icon over the flag. When the model has more than two servers, a small side area opens a
 * checkable server menu, and a pick goes to Connector.setServer.
 */
using Eldenix.Connection.Models;
using Eldenix.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Eldenix.Connection.Views {
	public partial class CountryView : BaseUserControl {
		/// <summary>
		/// Registered without metadata, so it starts as false; nothing in this class sets it.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(CountryView));

		public readonly Country model;

		public bool IsSelected {
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		public CountryView(Country _model) : base() {
			InitializeComponent();

			model = _model;
			img_flag.Source = model.getFlag;
			text_name.Text = model.getName;

			if(model.type == CountryTypes.UNAVAILABLE) {
				IsEnabled = false;
				Opacity = 0.8;
				img_flag.Opacity = 0.2;
				img_lock.Visibility = Visibility.Visible;
				text_name.Opacity = 0.8;
				ToolTip = Lang.current.country_is_not_available_in_free_mode;
			}
			else {
				img_lock.Visibility = Visibility.Collapsed;
			}

			// A null server list makes this comparison false, so the side area stays collapsed, as
			// it does with one or two servers.
			if(model.servers?.Count > 2) {
				brd_server.Visibility = Visibility.Visible;
				brd_server.ToolTip = Lang.current.click_to_select_server;
				brd_server.ContextMenu = new ContextMenu();

				MenuItem mi;
				foreach(Server server in model.servers) {
					mi = new MenuItem() { Header = server, IsCheckable = true, IsChecked = model.getSelectedServer == server };
					mi.Click += mi_Click;
					brd_server.ContextMenu.Items.Add(mi);
				}
				// The separator goes after the first server entry, so servers A, B and C show as
				// A, separator, B, C.
				brd_server.ContextMenu.Items.Insert(1, new Separator());
			}
			else brd_server.Visibility = Visibility.Collapsed;
		}

		private void mi_Click(object sender, RoutedEventArgs e) {
			// Unchecks every entry first, skipping the separator, so only the clicked server ends
			// up checked.
			for(int i = 0; i < brd_server.ContextMenu.Items.Count; i++) if(brd_server.ContextMenu.Items[i] is MenuItem) (brd_server.ContextMenu.Items[i] as MenuItem).IsChecked = false;

			MenuItem mi = e.OriginalSource as MenuItem; mi.IsChecked = true;
			Connector.setServer(model, mi.Header as Server);
		}

		protected override void Localize() {
			text_name.Text = model.getName;

			if(model.type == CountryTypes.UNAVAILABLE) {
				ToolTip = Lang.current.country_is_not_available_in_free_mode;
			}

			if(model.servers?.Count > 2) {
				brd_server.ToolTip = Lang.current.click_to_select_server;
			}
		}

		#region mouse evetns
		private void brd_country_MouseDown(object sender, MouseButtonEventArgs e) {
			Connector.setCountry(model);
		}

		private void brd_server_MouseDown(object sender, MouseButtonEventArgs e) {
			brd_server.ContextMenu.Placement = PlacementMode.Bottom;
			brd_server.ContextMenu.PlacementTarget = brd_server;
			brd_server.ContextMenu.IsOpen = true;
			// Marks the press handled so it does not route further up to parent elements.
			e.Handled = true;
		}
		#endregion
	}
}
