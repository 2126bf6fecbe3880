/*
 * Checks a server for a newer build and installs it. A check starts on authorization or on
 * request, clears the stored details and asks App.getApi. The answer comes back through
 * OnCheckForUpdatesFinished, which stores it, raises CheckingForUpdatesFinished and, for the first
 * result only, may open the update page. update then downloads the file named in the stored
 * details into Paths.UPDATE_DIR, reports progress, and runs the file and closes the app once the
 * download completes.
 */
using Eldenix.auth;
using Eldenix.log;
using Eldenix.settings;
using Eldenix.updates.models;
using Eldenix.updates.views;
using Eldenix.utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;

namespace Eldenix.updates
{
    public class UpdateManager
    {
        private const string TAG = "UpdatesManager";
        
        private UpdatesDetails updatesDetails;
        public UpdatesDetails getUpdateInfo { get { return updatesDetails; } }
        
        private WebClient downloadClient;
        
        /// <summary>
        /// True until the first check result arrives. It gates both the checks started by
        /// authorization and the automatic opening of the update page.
        /// </summary>
        private bool isAutoCheck = true;
        
        public event DownloadingProgressChangedHandler DownloadingUpdateProgressChanged = null;
        public event CheckingForUpdatesFinishedHandler CheckingForUpdatesFinished = null;
        
        public UpdateManager()
        {
            AuthManager.Authorized += AuthManager_Authorized;
        }

        private void AuthManager_Authorized()
        {
            if(isAutoCheck)
                checkForUpdates();
        }
        
        public void checkForUpdates()
        {
            // Cleared so that getUpdateInfo returns null until the new answer arrives.
            updatesDetails = null;
            App.getApi.rCheckForUpdates();
        }
                
        public void update()
        {
            try
            {
                // Needs a finished check: if updatesDetails is null, the exception is caught below
                // and logged.
                Uri downloadUri = new Uri(updatesDetails.downloadUrl);
                // The local name is the last segment of the URL path, e.g. a path ending in
                // /setup.exe saves to UPDATE_DIR/setup.exe.
                string updatesFilename = Path.Combine(Paths.UPDATE_DIR, Path.GetFileName(downloadUri.LocalPath));

                using (downloadClient = new WebClient())
                {
                    downloadClient.DownloadFileCompleted += delegate(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
                    {
                        // A cancelled or failed download ends silently, without starting the file
                        // or closing the app.
                        if (e.Cancelled || e.Error != null)
                            return;

                        Process.Start(updatesFilename);
                        App.close();
                    };

                    downloadClient.DownloadProgressChanged += delegate(object sender, DownloadProgressChangedEventArgs e)
                    {
                        if (DownloadingUpdateProgressChanged != null)
                            DownloadingUpdateProgressChanged(e.BytesReceived, e.TotalBytesToReceive, e.ProgressPercentage);
                    };

                    downloadClient.DownloadFileAsync(downloadUri, updatesFilename);
                }
            }
            catch (Exception ex)
            {
                Log.logError(TAG, "Update failed", ex);
            }
        }

        public void abortUpdating()
        {
            try
            {
                downloadClient.CancelAsync();
            }
            catch (Exception ex)
            {
                Log.logError(TAG, "Abort updating failed", ex);
            }
        }
        
        public void OnCheckForUpdatesFinished(UpdatesDetails _updatesDetails)
        {
            updatesDetails = _updatesDetails;

            // The update flag compares against a fixed number in the code: a reported versionCode
            // of 17 gives true and 16 gives false. The skip check is true unless the code equals
            // Settings.skippedUpdateVersionCode.
            bool isUpdateAvailable = updatesDetails.versionCode > 16;
            bool isUnapprovedVersion = updatesDetails.versionCode != Settings.skippedUpdateVersionCode;

            Invoker.Invoke(CheckingForUpdatesFinished, isUpdateAvailable);
            
            if (isAutoCheck)
            {
                if (isUpdateAvailable)
                {
                    if (isUnapprovedVersion)
                        Invoker.Invoke(new VoidHandler(UpdateWindow.openUpdatePage));
                }
            }

            // Cleared after every result, so later checks only raise the event.
            isAutoCheck = false;
        }
    }
}
