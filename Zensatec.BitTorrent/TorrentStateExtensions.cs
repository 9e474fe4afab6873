/*
 * Converts the torrent library's TorrentState into the downloader-level DownloadState, mostly one
 * to one, with Metadata mapped to Fetch.
 */
using System;
using Zensatec.Download;
using OctoTorrent.Common;

namespace Zensatec.BitTorrent
{
	static class TorrentStateExtensions
	{
		public static DownloadState ToDownloadState(this TorrentState torrentState)
		{
			switch (torrentState)
			{
				case TorrentState.Stopped:
					return DownloadState.Stopped;
				case TorrentState.Paused:
					return DownloadState.Paused;
				case TorrentState.Downloading:
					return DownloadState.Downloading;
				case TorrentState.Seeding:
					return DownloadState.Seeding;
				case TorrentState.Hashing:
					return DownloadState.Hashing;
				case TorrentState.Stopping:
					return DownloadState.Stopping;
				case TorrentState.Error:
					return DownloadState.Error;
                case TorrentState.Metadata:
			        return DownloadState.Fetch;
				default:
					// Any unlisted state throws, and that exception also surfaces through the
					// downloader's State property and its state-change handler.
					throw new ArgumentOutOfRangeException("torrentState");
			}
		}

	}
}
