namespace Torlatro.Acplay.ClientLibrary.Service.Entity
{
    public class TvChannelList
    {
        public TvChannelItem[] ChannelList { get; set; }

        /// <summary>
        /// The encrypted MD5 of the channels' ids and addresses.
        /// </summary>
        public string Hash { get; set; }
    }

    public class TvChannelItem
    {
        /// <summary>
        /// MatchResult.Type of a TV channel's match.
        /// </summary>
        public const int TvMatchType = 99;

        public string ChannelId { get; set; }

        public string ChannelName { get; set; }

        /// <summary>
        /// The stream's absolute URI.
        /// </summary>
        public string Address { get; set; }

        public bool Recommend { get; set; }

        /// <summary>
        /// The user who added the channel; 0 for the service's own.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// The group the TV list shows the channel in (TvList groups by it through BooleanToTextConverter).
        /// </summary>
        public bool BaseSource { get; set; }

        /// <summary>
        /// The match that the channel's comments are read and sent under.
        /// </summary>
        public MatchResult ToMatchResult()
        {
            return new MatchResult { EpisodeId = ChannelId, AnimeTitle = ChannelName, EpisodeTitle = "", Shift = 0, Type = TvMatchType, Token = "" };
        }

        public override string ToString()
        {
            return ChannelName;
        }
    }

    /// <summary>
    /// The channel info answer; Body holds the encrypted segments of a PrivateChannelInfo in JSON.
    /// </summary>
    public class PrivateChannelResponse
    {
        public string Body { get; set; }
    }

    public class PrivateChannelInfo
    {
        public string Token { get; set; }

        public string CurrentTime { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string Address { get; set; }

        public string AdText { get; set; }

        public int Rank { get; set; }
    }
}
