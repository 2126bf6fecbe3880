/*
 * Shows an update download in progress and lets the user cancel it. While the page is open it
 * listens to the update manager's progress event and turns each report into a kilobyte caption and
 * a bar value. The heading names the file taken from the update's download address.
 */
using System.Windows;
using System.Windows.Controls;
using Eldenix.utils;

namespace Eldenix.updates.views
{
    /// <summary>
    /// Interaction logic for DownloadingPage.xaml
    /// </summary>
    public partial class DownloadingPage : Eldenix.views.BasePage
    {
        public DownloadingPage(Eldenix.views.BasePageHostWindow _parentWindow)
            : base(_parentWindow)
        {
            InitializeComponent();
        }

        public override void OnOpened()
        {
            // Subscribes only while the page is open. OnClosed must remove this handler so the
            // manager stops updating a closed page.
            App.getUpdateManager.DownloadingUpdateProgressChanged += UpdateManager_DownloadingUpdateProgressChanged;
        }

        public override void OnClosed()
        {
            // A new delegate with the same target and method removes the one added in OnOpened.
            App.getUpdateManager.DownloadingUpdateProgressChanged -= UpdateManager_DownloadingUpdateProgressChanged;
        }

        void UpdateManager_DownloadingUpdateProgressChanged(long _bytesReceived, long _totalBytesToReceive, int _progressPercentage)
        {
            // Converts bytes to kilobytes: 1536 bytes gives 1.5, which the caption shows as
            // 1.50KB.
            double bytesReceived = _bytesReceived / 1024f;
            double totalBytesToReceive = _totalBytesToReceive / 1024f;
            textDownloadingProgress.Text = string.Format("{0:0.00}KB / {1:0.00}KB ({2}%)", bytesReceived, totalBytesToReceive, _progressPercentage);
            // The bar runs from 0 to 100, so the percentage is used unchanged.
            progressBarDownloading.Value = _progressPercentage;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Aborts the update before the dialog closes.
            App.getUpdateManager.abortUpdating();
            hostWindow.Close();
        }

        protected override void OnLocalized()
        {
            string fileName = "";
            Eldenix.updates.models.UpdatesDetails updateInfo = App.getUpdateManager.getUpdateInfo;
            if (updateInfo != null)
            {
                // Uses the last path segment of the download address, without any query string. If
                // there is no update info, the name stays empty.
                fileName = System.IO.Path.GetFileName(new System.Uri(updateInfo.downloadUrl).LocalPath);
            }
            textDownloading.Text = string.Format(Lang.current.downloading_something, fileName);
        }
    }
}
