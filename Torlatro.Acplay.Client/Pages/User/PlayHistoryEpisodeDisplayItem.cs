using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Torlatro.Acplay.Client.Pages.User
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// A history episode plus the text shown for it in the list.
    /// </summary>
    public class PlayHistoryEpisodeDisplayItem : PlayHistoryEpisodeItem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PlayHistoryEpisodeDisplayItem()
        {
        }

        public string DisplayTitle { get; set; }
    }
}
