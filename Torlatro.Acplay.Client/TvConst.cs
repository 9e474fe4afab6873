namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// Event names of the live-channel playback.
    /// </summary>
    public static class TvConst
    {
        /// <summary>Handled by VideoPlayerViewModel as "SetVideoTime".</summary>
        public const string Player_FrameHelper_ResetExitTime = "SetVideoTime";

        public const string Comment_AddAdLog = "Comment_AddAdLog";
    }
}
