/*
 * Groups one anime's ID, title, image and preformatted last-play text with the episode display
 * rows shown beneath it.
 */
using System;

namespace Torlatro.Acplay.Client.Pages.User
{

    public class PlayHistoryAnimeDisplayItem
    {
        public PlayHistoryAnimeDisplayItem()
        {
        }

        public int AnimeId { get; set; }

        public string AnimeTitle { get; set; }

        public Uri ImageUri { get; set; }

        public string LastTime { get; set; }

        public PlayHistoryEpisodeDisplayItem[] Episodes { get; set; }
    }
}
