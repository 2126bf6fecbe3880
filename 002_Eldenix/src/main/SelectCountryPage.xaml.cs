/*
 * Lists the connection manager's countries as CountryView tiles, with the selected country marked,
 * and shows a progress line while the list is not loaded. While the page is open it follows the
 * manager's CountriesUpdated and SelectCountryChanged events. A tile hands the chosen country or
 * server to the manager, and the manual SelectCountryChanged that follows takes the host back to
 * the main page. The sort menu calls the manager's sortByName or sortByPriority, and its check marks
 * follow Settings.sortCountriesByName.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Eldenix.connection.models;
using Eldenix.connection.views;
using Eldenix.settings;
using Eldenix.utils;
using Eldenix.views;

namespace Eldenix.main
{
    public partial class SelectCountryPage : BasePage
    {
        public SelectCountryPage(BasePageHostWindow _parentWindow) : base(_parentWindow)
        {
            InitializeComponent();
        }

        public override void OnOpened()
        {
            App.getConnectionManager.CountriesUpdated += ConnectionManager_CountriesUpdated;
            App.getConnectionManager.SelectCountryChanged += ConnectionManager_SelectCountryChanged;

            updateCountries();
        }

        public override void OnClosed()
        {
            App.getConnectionManager.CountriesUpdated -= ConnectionManager_CountriesUpdated;
            App.getConnectionManager.SelectCountryChanged -= ConnectionManager_SelectCountryChanged;
        }

        public override string getTitle()
        {
            return Lang.current.select_country_or_server;
        }

        private void ConnectionManager_CountriesUpdated()
        {
            updateCountries();
        }

        private void ConnectionManager_SelectCountryChanged(bool _isManual)
        {
            // A manual change comes from a tile of this page: the choice is made.
            if (_isManual)
            {
                switchPage(new MainPage(hostWindow));
            }
            else
            {
                updateSelectedCountry();
            }
        }

        private void updateCountries()
        {
            List<Country> countries = App.getConnectionManager.getCountries;

            listBoxCountries.Items.Clear();

            if (countries == null)
            {
                listBoxCountries.Visibility = Visibility.Hidden;
                lineProgressBarCountries.Visibility = Visibility.Visible;
                buttonSort.IsEnabled = false;
            }
            else
            {
                foreach (Country country in countries)
                {
                    listBoxCountries.Items.Add(new CountryView(country));
                }

                listBoxCountries.Visibility = Visibility.Visible;
                lineProgressBarCountries.Visibility = Visibility.Hidden;
                buttonSort.IsEnabled = true;

                updateSelectedCountry();
            }

            updateSortMenu();
        }

        private void updateSelectedCountry()
        {
            Country selectedCountry = App.getConnectionManager.getSelectedCountry;
            CountryView selectedView = null;

            foreach (CountryView countryView in listBoxCountries.Items)
            {
                countryView.IsSelected = countryView.country == selectedCountry;

                if (countryView.IsSelected)
                {
                    selectedView = countryView;
                }
            }

            // Assigned once: setting the item already selected raises no SelectionChanged.
            listBoxCountries.SelectedItem = selectedView;
        }

        private void listBoxCountries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the manager's selection is marked; a click on a locked tile or an arrow key
            // must not move the mark.
            updateSelectedCountry();
        }

        private void updateSortMenu()
        {
            menuItemSortByName.IsChecked = Settings.sortCountriesByName;
            menuItemSortByPriority.IsChecked = !Settings.sortCountriesByName;
        }

        private void buttonSort_Click(object sender, RoutedEventArgs e)
        {
            buttonSort.ContextMenu.Placement = PlacementMode.Bottom;
            buttonSort.ContextMenu.PlacementTarget = buttonSort;
            buttonSort.ContextMenu.IsOpen = true;
        }

        private void menuItemSortByName_Click(object sender, RoutedEventArgs e)
        {
            // The manager raises CountriesUpdated, which rebuilds the list and the check marks.
            App.getConnectionManager.sortByName();
        }

        private void menuItemSortByPriority_Click(object sender, RoutedEventArgs e)
        {
            App.getConnectionManager.sortByPriority();
        }

        protected override void OnLocalized()
        {
            buttonSort.Content = Lang.current.sort;
            menuItemSortByName.Header = Lang.current.sort_by_name;
            menuItemSortByPriority.Header = Lang.current.sort_by_priority;
        }
    }
}
