namespace Torlatro.Acplay.ClientLibrary.Service.Entity
{
    /// <summary>
    /// An episode that a video file (or a TV channel) is matched to. Kept in the match cache as XML.
    /// </summary>
    public class MatchResult
    {
        /// <summary>
        /// The episode id as text; a TV channel's match carries the channel id.
        /// </summary>
        public string EpisodeId { get; set; }

        public string AnimeTitle { get; set; }

        public string EpisodeTitle { get; set; }

        /// <summary>
        /// The anime type (see AnimeType); 99 for a TV channel.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Seconds the comments are moved by.
        /// </summary>
        public float Shift { get; set; }

        /// <summary>
        /// A private channel's token; empty for other matches.
        /// </summary>
        public string Token { get; set; }
    }

    public static class MatchResultExtensions
    {
        /// <summary>
        /// A match to an episode of the service, whose EpisodeId is a number; a TV channel's match is not.
        /// </summary>
        public static bool IsNormalMatch(this MatchResult match)
        {
            return match.Type != TvChannelItem.TvMatchType;
        }
    }
}
