namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// Event names of the TV comments and the player.
    /// </summary>
    public static class TvConst
    {
        public const string Comment_AddAdLog = "Comment_AddAdLog";

        /// <summary>The player seeks on this name (VideoPlayerViewModel registers "SetVideoTime").</summary>
        public const string Player_FrameHelper_ResetExitTime = "SetVideoTime";
    }
}
