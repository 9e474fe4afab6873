/*
 * Tells handlers which download changed state, and from which state to which.
 */
using System;

namespace Zensatec.Download
{
    public class DownloadStateChangedEventArgs : EventArgs
    {
        public IDownloader Downloader { get; set; }

        public DownloadState OldState { get; set; }

        public DownloadState NewState { get; set; }
    }
}
