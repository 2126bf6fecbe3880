/*
 * Shows the About window with the version, description and support headers filled from
 * Lang.current, and keeps at most one open copy through the static instance field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eldenix.utils;
using Eldenix.views;

namespace Eldenix.help.views
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : BaseWindow
    {
        /// <summary>
        /// Set by openSingleInstance and cleared in OnClosed, so it only refers to a window that is
        /// still open.
        /// </summary>
        private static AboutWindow instance = null;

        public AboutWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // A closed WPF window cannot be shown again, so clearing the reference makes the next
            // open build a new one.
            instance = null;
        }

        private void textSite_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Urls.openUrlIgnoringErrors("https://www.eldenix.example");
        }

        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Selects the whole read-only field on double-click so a contact can be copied in one
            // go.
            tb.SelectAll();
        }

        // translate all texts
        protected override void OnLocalized()
        {
            Title = Lang.current.about;
            // The version number is fixed in code and placed into the localized format string.
            textVersion.Text = String.Format(Lang.current.version, App.VERSION);

            groupBaxDescription.Header = Lang.current.description;
            textDescription.Text = Lang.current.description_message;

            groupBoxTechnicalSupport.Header = Lang.current.technical_support;
        }

        public static void openSingleInstance()
        {
            if (instance == null)
            {
                instance = new AboutWindow();
            }

            // Activate brings an already open window to the front rather than only showing it.
            instance.Show();
            instance.Activate();
        }
    }
}
