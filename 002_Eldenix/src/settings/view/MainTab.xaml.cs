using Eldenix.utils;
using Eldenix.views;
using Microsoft.Win32;
using System.Windows.Controls;

namespace Eldenix.settings.view
{
    /// <summary>
    /// Interaction logic for MainTab.xaml
    /// </summary>
    public partial class MainTab : BaseUserControl
    {
        private const string AUTORUN_KEY = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string AUTORUN_VALUE = "Eldenix";

        public MainTab()
        {
            InitializeComponent();
        }

        public void setControlsStateFromSettings()
        {
            foreach (ComboBoxItem item in comboBoxLanguage.Items)
            {
                if (item.Tag.ToString() == Lang.current.lang_code)
                {
                    comboBoxLanguage.SelectedItem = item;
                    break;
                }
            }
            checkBoxAutorun.IsChecked = Settings.autorun;
            checkBoxAutoconnect.IsChecked = Settings.autoconnect;
            checkBoxShowMainOnStart.IsChecked = Settings.showMainOnStart;
            checkBoxShowNotifications.IsChecked = Settings.showNotifications;
        }

        public void setSettingsFromControlState()
        {
            ComboBoxItem selectedLanguage = comboBoxLanguage.SelectedItem as ComboBoxItem;
            if (selectedLanguage != null && selectedLanguage.Tag.ToString() != Lang.current.lang_code)
            {
                Lang.load(selectedLanguage.Tag.ToString());
            }

            Settings.autorun = checkBoxAutorun.IsChecked == true;
            try
            {
                if (Settings.autorun)
                {
                    Registry.SetValue("HKEY_CURRENT_USER\\" + AUTORUN_KEY, AUTORUN_VALUE, GetType().Assembly.Location);
                }
                else
                {
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(AUTORUN_KEY, true);
                    key.DeleteValue(AUTORUN_VALUE, false);
                    key.Close();
                }
            }
            catch { }

            Settings.autoconnect = checkBoxAutoconnect.IsChecked == true;
            Settings.showMainOnStart = checkBoxShowMainOnStart.IsChecked == true;
            Settings.showNotifications = checkBoxShowNotifications.IsChecked == true;
        }

        protected override void OnLocalized()
        {
            groupBoxLanguage.Header = Lang.current.interface_language;
            groupBoxOptions.Header = Lang.current.options;
            checkBoxAutorun.Content = Lang.current.autorun_with_windows;
            checkBoxAutoconnect.Content = Lang.current.autoconnect_on_startup;
            checkBoxShowMainOnStart.Content = Lang.current.show_main_window_on_startup;
            checkBoxShowNotifications.Content = Lang.current.show_notifications;
        }
    }
}
