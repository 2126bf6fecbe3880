/*
 * Shows a waiting page that starts an update check when opened. When the UpdateManager reports the
 * result, the page replaces itself in the same host window with UpdatePage or LatestVersionPage.
 */
using Eldenix.views;
using System.Windows;

namespace Eldenix.updates.views
{
    /// <summary>
    /// Interaction logic for CheckingForUpdatesPage.xaml
    /// </summary>
    public partial class CheckingForUpdatesPage : BasePage
    {
        public CheckingForUpdatesPage(BasePageHostWindow _parentWindow) : base(_parentWindow)
        {
            InitializeComponent();
        }

        public override void OnOpened()
        {
            // The handler is attached before the check starts so the result cannot be missed, and
            // it is detached in OnClosed so a closed page no longer reacts.
            App.getUpdateManager.CheckingForUpdatesFinished += UpdateManager_CheckingForUpdatesFinished;
            App.getUpdateManager.checkForUpdates();
        }

        public override void OnClosed()
        {
            App.getUpdateManager.CheckingForUpdatesFinished -= UpdateManager_CheckingForUpdatesFinished;
        }

        private void UpdateManager_CheckingForUpdatesFinished(bool _isUpdateAvailable)
        {
            if (_isUpdateAvailable)
                switchPage(new UpdatePage(hostWindow));
            else
                switchPage(new LatestVersionPage(hostWindow));
        }
        
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the whole host window; a check that was already sent is not cancelled here.
            hostWindow.Close();
        }
        
        protected override void OnLocalized()
        {
            textCheckingForUpdates.Text = Eldenix.utils.Lang.current.checking_for_updates;
            buttonCancel.Content = Eldenix.utils.Lang.current.cancel;
        }
    }
}
