/*
 * Builds one selectable country tile from a Country model: the constructor fills flag and name,
 * dims and locks the tile when the country is unavailable, shows the P2P marker when P2P is not
 * allowed, and attaches a server context menu when the country has more than two servers. Clicking
 * the tile hands the country to the connection manager, while clicking the server marker opens the
 * menu, and choosing an entry hands both country and server to it. The menu keeps exactly one
 * entry checked. OnLocalized re-reads the language-dependent texts from Lang.current.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eldenix.connection.models;
using Eldenix.utils;
using Eldenix.views;
using System.Windows.Controls.Primitives;

namespace Eldenix.connection.views
{
    /// <summary>
    /// Interaction logic for CountryView.xaml
    /// <br/>
    /// User can select a country from this view
    /// </summary>
    public partial class CountryView : BaseUserControl
    {

        /// <summary>
        /// Model the tile was built from; it is fixed after construction and passed unchanged to
        /// the connection manager on every click.
        /// </summary>
        public readonly Country country;

        /// <summary>
        /// Registered without metadata, so it defaults to false; nothing in this class sets it.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(CountryView));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public CountryView(Country _country)
        {
            InitializeComponent();

            country = _country;
            imageFlag.Source = country.getFlag;
            textName.Text = country.getName;

            if (country.type == CountryTypes.UNAVAILABLE)
            {
                // A disabled element gets no mouse input, so neither MouseDown handler can fire
                // for an unavailable country.
                IsEnabled = false;
                Opacity = 0.8;
                imageFlag.Opacity = 0.2;
                imageLock.Visibility = Visibility.Visible;
                textName.Opacity = 0.8;

                ToolTip = Lang.current.country_is_not_available_in_free_mode;
            }
            else
            {
                imageLock.Visibility = Visibility.Hidden;
            }

            if (country.isP2pAllowed)
            {
                borderP2p.Visibility = Visibility.Hidden;
            }
            else
            {
                borderP2p.Visibility = Visibility.Visible;
            }

            // show border with context menu?
            if (country.servers != null && country.servers.Count > 2)
            {
                // The menu only appears for more than two servers; with one or two the marker
                // stays hidden and no server can be picked from this tile.
                borderServer.Visibility = Visibility.Visible;
                borderServer.ToolTip = Lang.current.click_to_select_server;

                borderServer.ContextMenu = new ContextMenu();
                // Each item's Header is the Server itself, so mi_Click can read it back; the item
                // equal to the country's current selection starts checked.
                foreach (Server item in country.servers)
                {
                    // checkable menu item
                    MenuItem mi = new MenuItem()
                    {
                        Header = item,
                        IsCheckable = true,
                        IsChecked = country.getSelectedServer == item,
                    };

                    // selecting as selected server, again
                    mi.Click += new RoutedEventHandler(mi_Click);

                    // add to context menu
                    borderServer.ContextMenu.Items.Add(mi);
                }

                // Inserted after the first item, so with three servers the menu reads server,
                // separator, server, server.
                borderServer.ContextMenu.Items.Insert(1, new Separator());

            }
            else
            {
                borderServer.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// user is selecting new country
        /// </summary>
        private void borderCountry_MouseDown(object sender, MouseButtonEventArgs e)
        {
            App.getConnectionManager.setCountry(country);
        }

        /// <summary>
        /// user is selecting server from a list
        /// </summary>
        private void borderServer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            borderServer.ContextMenu.Placement = PlacementMode.Bottom;
            borderServer.ContextMenu.PlacementTarget = borderServer;
            borderServer.ContextMenu.IsOpen = true;
            // Marking the event handled stops it routing further up past this border.
            e.Handled = true;
        }

        /// <summary>
        /// user selected a new server
        /// </summary>
        private void mi_Click(object sender, RoutedEventArgs e)
        {
            // Clears every check first; the type test skips the Separator, which is not a
            // MenuItem.
            for (int i = 0; i < borderServer.ContextMenu.Items.Count; i++)
            {
                if (borderServer.ContextMenu.Items[i] is MenuItem)
                {
                    ((MenuItem)borderServer.ContextMenu.Items[i]).IsChecked = false;
                }
            }

            MenuItem clickedMenuItem = e.OriginalSource as MenuItem;
            clickedMenuItem.IsChecked = true;

            App.getConnectionManager.setServer(country, clickedMenuItem.Header as Server);
        }

        protected override void OnLocalized()
        {
            textName.Text = country.getName;

            if (country.type == CountryTypes.UNAVAILABLE)
            {
                ToolTip = Lang.current.country_is_not_available_in_free_mode;
            }

            // The P2P tooltip is set only here, not in the constructor.
            borderP2p.ToolTip = Lang.current.p2p_not_allowed_for_this_country;

            borderServer.ToolTip = Lang.current.click_to_select_server;
        }
    }
}
