/*
 * Wraps one torrent manager as a generic downloader. The constructor subscribes to the manager's
 * state-change event and re-raises each change as DownloadStateChanged, with both states
 * converted. The properties read progress, speeds and byte totals live from the manager on each
 * access. Start, Pause and Stop run the manager calls on a background task, and Stop also
 * unregisters the manager from its engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zensatec.Download;
using OctoTorrent.Client;
using OctoTorrent.Common;


namespace Zensatec.BitTorrent
{
    public class BitTorrentDownloader: IDownloader
    {
        public BitTorrentDownloader(TorrentManager manager, string url, string downloadPath)
        {
            m_manager = manager;
            this.Url = url;
            this.LocalPath = downloadPath;
            m_manager.TorrentStateChanged += ManagerOnTorrentStateChanged;
        }

        private void ManagerOnTorrentStateChanged(object sender, TorrentStateChangedEventArgs torrentStateChangedEventArgs)
        {
            OnDownloadStateChanged(new DownloadStateChangedEventArgs
            {
                Downloader = this,
                OldState = torrentStateChangedEventArgs.OldState.ToDownloadState(),
                NewState = torrentStateChangedEventArgs.NewState.ToDownloadState()
            });
        }


		public List<TorrentFile> Files
		{
			get
			{
				// With no manager or no loaded torrent this returns an empty list rather than
				// null; otherwise it returns a new list copied from the torrent's files.
				if (m_manager != null && m_manager.Torrent != null)
				{
					return m_manager.Torrent.Files.ToList();
				}
				return new List<TorrentFile>();
			}
		}

		public string InfoHash
		{
			get
			{
				// This hex form, without upper-casing, matches the key format the engine uses for
				// fast-resume entries, and the engine's UnRegister looks entries up by it.
				return m_manager.Torrent.InfoHash.ToHex();
			}
		}

		#region IDownloader Members
		public void Dispose()
		{
			m_manager.Dispose();
		}

		public event EventHandler<DownloadStateChangedEventArgs> DownloadStateChanged;

		protected virtual void OnDownloadStateChanged(DownloadStateChangedEventArgs e)
		{
			EventHandler<DownloadStateChangedEventArgs> handler = DownloadStateChanged;
			if (handler != null) handler(this, e);
		}

		public string Title
		{
            get { return m_manager.Torrent.Name??"[未命名]"; }
		}

        public string Url { get; private set; }

	    public string LocalPath { get; private set; }

	    public int DownloadSpeed
		{
			get { return m_manager.Monitor.DownloadSpeed; }
		}

		public int UploadSpeed
		{
			get { return m_manager.Monitor.UploadSpeed; }
		}

		public long TotalDownloaded
		{
            get { return m_manager.Torrent.Files.Sum(t => t.BytesDownloaded); }
		}

	    /// <summary>
	    /// Files marked DoNotDownload, such as those named in the engine's Ignore setting, are left
	    /// out of this total but not out of TotalDownloaded.
	    /// </summary>
	    public long TotalLength { get { return m_manager.Torrent.Files.Where(f => f.Priority != Priority.DoNotDownload)
	                                                    .Sum(f => f.Length); }
	    }

		public long TotalUploaded
		{
			get { return m_manager.Monitor.DataBytesUploaded; }
		}

		public double Progress
		{
			// Divides by 100, so a manager progress of 100 is reported as 1.
			get { return m_manager.Progress / 100; }
		}

		public string StartTime
		{
			get { return m_manager.StartTime.ToString("yyyy-MM-dd HH:mm:ss"); }
		}

		public DownloadState State
		{
			get{ return m_manager.State.ToDownloadState(); }
		}

		public Task Start()
		{
			return TaskEx.Run(() =>
				{
					m_manager.Start();
				});
		}

		public Task Pause()
		{
			return TaskEx.Run(() =>
				{
					m_manager.Pause();
				});
		}

		public Task Stop()
		{
			return TaskEx.Run(() =>
			{
				m_manager.Stop();

				// Polls every 200 ms so that Unregister is called only after the manager reports
				// Stopped.
				while (m_manager.State != TorrentState.Stopped)
				{
					Thread.Sleep(200);
				}

				m_manager.Engine.Unregister(m_manager);

			});
						
		}

		public string GetIdentify()
		{
			return m_manager.Torrent.InfoHash.ToHex().ToUpper();
		}

		#endregion

	    private TorrentManager m_manager;
	}
}
