/*
 * Extends a play-history episode entity with one string holding the title text shown for it.
 */
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Torlatro.Acplay.Client.Pages.User
{

    public class PlayHistoryEpisodeDisplayItem : PlayHistoryEpisodeItem
    {
        public PlayHistoryEpisodeDisplayItem()
        {
        }

        public string DisplayTitle { get; set; }
    }
}
