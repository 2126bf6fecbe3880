/*
 * Offers the update found by the update manager's last check: its version name next to the
 * installed one, and its release notes. Update starts the download and shows the downloading
 * page; skip this version remembers the version code in the settings so the automatic check no
 * longer offers it, then closes the window; remind me later only closes the window.
 */
using System.Windows;
using Eldenix.settings;
using Eldenix.updates.models;
using Eldenix.utils;

namespace Eldenix.updates.views
{
    /// <summary>
    /// Interaction logic for UpdatePage.xaml
    /// </summary>
    public partial class UpdatePage : Eldenix.views.BasePage
    {
        public UpdatePage(Eldenix.views.BasePageHostWindow _parentWindow)
            : base(_parentWindow)
        {
            InitializeComponent();
        }

        public override void OnOpened()
        {
            UpdatesDetails updateInfo = App.getUpdateManager.getUpdateInfo;
            if (updateInfo != null)
            {
                txtChangelog.Text = updateInfo.changelog;
            }
        }

        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            App.getUpdateManager.update();
            switchPage(new DownloadingPage(hostWindow));
        }

        private void buttonSkipThisVersion_Click(object sender, RoutedEventArgs e)
        {
            UpdatesDetails updateInfo = App.getUpdateManager.getUpdateInfo;
            if (updateInfo != null)
            {
                Settings.skippedUpdateVersionCode = updateInfo.versionCode;
                Settings.save();
            }
            hostWindow.Close();
        }

        private void buttonRemindMeLater_Click(object sender, RoutedEventArgs e)
        {
            hostWindow.Close();
        }

        protected override void OnLocalized()
        {
            string versionName = "";
            UpdatesDetails updateInfo = App.getUpdateManager.getUpdateInfo;
            if (updateInfo != null)
            {
                versionName = updateInfo.versionName;
            }

            textNewVersionIsAvailable.Text = Lang.current.new_version_is_available;
            // {0} is the offered version, {1} the installed one.
            textWouldYouLikeToUpdate.Text = string.Format(Lang.current.would_you_like_to_update, versionName, App.VERSION);
            textReleaseNotes.Text = Lang.current.release_notes;
            buttonUpdate.Content = Lang.current.update;
            buttonSkipThisVersion.Content = Lang.current.skip_this_version;
            buttonRemindMeLater.Content = Lang.current.remind_me_later;
        }
    }
}
