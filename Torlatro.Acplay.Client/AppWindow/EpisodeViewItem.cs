/*
 * Pairs an episode with its parent anime's title and type id, so one item has enough to show in a
 * flat list.
 */
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using System;

namespace Torlatro.Acplay.Client.AppWindow
{
    public class EpisodeViewItem : Episode
    {
        private string animeTitle;
        public string AnimeTitle
        {
            get { return animeTitle; }
            set { animeTitle = value; }
        }

        private int animeType;
        /// <summary>
        /// Raw numeric type id. AnimeType.GetTypeDescription turns it into a name.
        /// </summary>
        public int AnimeType
        {
            get { return animeType; }
            set { animeType = value; }
        }

        /// <summary>
        /// Only Id and Title come from the episode, and all values are copied once.
        /// </summary>
        public EpisodeViewItem(Anime anime, Episode episode)
        {
            this.Id = episode.Id;
            this.Title = episode.Title;
            this.AnimeTitle = anime.Title;
            this.AnimeType = anime.Type;
        }
    }
}
