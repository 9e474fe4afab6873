// Part of the stand-in for the online comment service (see OnlineService.cs): the bodies the client library posts.
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.DmEngine;

namespace StandInServer.Service
{
    internal class UserRequest
    {
        public int UserId { get; set; }

        public int Token { get; set; }
    }

    internal class MatchPost : UserRequest
    {
        public MatchResult Match { get; set; }

        public VideoInformation Video { get; set; }
    }

    internal class RelatedPost : UserRequest
    {
        public string EpisodeId { get; set; }

        public string Provider { get; set; }

        public string Url { get; set; }

        public float Shift { get; set; }

        public bool DownVote { get; set; }
    }

    internal class CommentPost : UserRequest
    {
        public MatchResult Match { get; set; }

        public DmItem Comment { get; set; }
    }

    internal class ChannelPost : UserRequest
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public int Hours { get; set; }
    }

    internal class AdLogPost
    {
        public string ChannelId { get; set; }

        public string Token { get; set; }

        public string[] AdTexts { get; set; }
    }
}
