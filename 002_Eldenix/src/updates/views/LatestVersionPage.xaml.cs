/*
 * Tells the user the newest version is already installed and closes the host window when OK is
 * pressed.
 */
using System.Windows;
using System.Windows.Controls;
using Eldenix.utils;

namespace Eldenix.updates.views
{
    /// <summary>
    /// Interaction logic for LatestVersionPage.xaml
    /// </summary>
    public partial class LatestVersionPage : Eldenix.views.BasePage
    {
        public LatestVersionPage(Eldenix.views.BasePageHostWindow _parentWindow)
            : base(_parentWindow)
        {
            InitializeComponent();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Only closes the window and starts nothing else.
            hostWindow.Close();
        }

        protected override void OnLocalized()
        {
            // Takes the message from the current language's strings.
            textLatestVersion.Text = Lang.current.latest_version_is_istalled;
        }
    }
}
