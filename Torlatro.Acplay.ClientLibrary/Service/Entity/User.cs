using System;

namespace Torlatro.Acplay.ClientLibrary.Service.Entity
{
    public class LoginResponse
    {
        /// <summary>
        /// The user id and token don't name a signed-in user.
        /// </summary>
        public bool NeedLogin { get; set; }

        public int UserId { get; set; }

        public int Token { get; set; }

        /// <summary>
        /// The user type the login page was opened with.
        /// </summary>
        public string UserType { get; set; }

        public string ExternalId { get; set; }

        public string AccessToken { get; set; }

        public string ScreenName { get; set; }

        /// <summary>
        /// An absolute URL, or empty.
        /// </summary>
        public string ProfileImage { get; set; }
    }

    public class PlayHistoryRequest
    {
        public int UserId { get; set; }

        public int Token { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }
    }

    public class AddPlayHistoryRequest
    {
        public int UserId { get; set; }

        public int Token { get; set; }

        public int EpisodeId { get; set; }
    }

    public class PlayHistoryResponse
    {
        public PlayHistoryAnimeItem[] PlayHistories { get; set; }
    }

    public class PlayHistoryAnimeItem
    {
        public int AnimeId { get; set; }

        public string AnimeTitle { get; set; }

        public string ImageUrl { get; set; }

        public PlayHistoryEpisodeItem[] Episodes { get; set; }
    }

    public class PlayHistoryEpisodeItem
    {
        public int EpisodeId { get; set; }

        public string EpisodeTitle { get; set; }

        /// <summary>
        /// When it was played, as "yyyy年MM月dd日 HH点mm分ss秒".
        /// </summary>
        public string Time { get; set; }
    }
}
