using System;
using System.Threading.Tasks;

namespace Zensatec.Download
{
    /// <summary>
    /// One download, created by an <see cref="IDownloadEngine"/>.
    /// </summary>
    public interface IDownloader : IDisposable
    {
        event EventHandler<DownloadStateChangedEventArgs> DownloadStateChanged;

        string Title { get; }

        string Url { get; }

        string LocalPath { get; }

        int DownloadSpeed { get; }

        int UploadSpeed { get; }

        long TotalDownloaded { get; }

        long TotalLength { get; }

        long TotalUploaded { get; }

        /// <summary>
        /// Fraction done, from 0 to 1.
        /// </summary>
        double Progress { get; }

        string StartTime { get; }

        DownloadState State { get; }

        Task Start();

        Task Pause();

        Task Stop();

        /// <summary>
        /// The download's identity, the key of its task.
        /// </summary>
        string GetIdentify();
    }
}
