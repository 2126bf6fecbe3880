/*
 * Callbacks for the result of an update check and for download progress.
 */
using System.Windows;
using Eldenix.log.models;
using Eldenix.utils;

namespace Eldenix.updates
{
    public delegate void CheckingForUpdatesFinishedHandler(bool _isUpdateAvailable);

    /// <summary>
    /// Byte counts are long, so large files do not overflow. For example, 512 of 2048 bytes comes
    /// with a progress percentage of 25.
    /// </summary>
    public delegate void DownloadingProgressChangedHandler(long _bytesReceived, long _totalBytesToReceive, int _progressPercentage);
}
