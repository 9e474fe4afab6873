// Part of the stand-in for the online comment service (see OnlineService.cs): the shape of its data folder's
// service.json.
using System.Collections.Generic;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace StandInServer.Service
{
    /// <summary>
    /// service.json: the catalog of anime and their episodes' files, the users, the releases, the announcements,
    /// the official filter and the TV channels.
    /// </summary>
    internal class ServiceCatalog
    {
        public List<CatalogAnime> Animes { get; set; } = new List<CatalogAnime>();

        public List<LoginResponse> Users { get; set; } = new List<LoginResponse>();

        /// <summary>
        /// The program's latest release per update channel ("Stable", "Beta").
        /// </summary>
        public Dictionary<string, Release> Releases { get; set; } = new Dictionary<string, Release>();

        public string DownloadUrl { get; set; }

        public string MainPage { get; set; }

        /// <summary>
        /// The latest plug-in files; FileName is also the file's name under files/.
        /// </summary>
        public List<Release> Plugins { get; set; } = new List<Release>();

        public UrlAnnouncement[] Announcements { get; set; } = new UrlAnnouncement[0];

        public List<FilterItem> Filter { get; set; } = new List<FilterItem>();

        public List<TvChannelItem> Channels { get; set; } = new List<TvChannelItem>();

        public List<PrivateChannel> PrivateChannels { get; set; } = new List<PrivateChannel>();
    }

    internal class CatalogAnime
    {
        public int AnimeId { get; set; }

        public string Title { get; set; }

        public int Type { get; set; }

        public string ImageUrl { get; set; }

        public List<CatalogEpisode> Episodes { get; set; } = new List<CatalogEpisode>();
    }

    internal class CatalogEpisode
    {
        /// <summary>
        /// The anime's id times 10000 plus the episode's number.
        /// </summary>
        public int EpisodeId { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The video files known to be this episode (name, hash, size).
        /// </summary>
        public List<VideoInformation> Files { get; set; } = new List<VideoInformation>();

        public List<RelatedItem> Relateds { get; set; } = new List<RelatedItem>();
    }

    /// <summary>
    /// A release of the program (Version, and the package under files/) or of a plug-in (Version, FileName).
    /// </summary>
    internal class Release
    {
        public string Version { get; set; }

        public string FileName { get; set; }
    }

    internal class PrivateChannel : PrivateChannelInfo
    {
        public string ChannelId { get; set; }
    }
}
