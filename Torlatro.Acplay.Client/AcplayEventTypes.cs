namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// Event names raised after a comment or subtitle file is loaded by hand.
    /// </summary>
    public static class AcplayEventTypes
    {
        public const string DanmakuSourceChanged = "DanmakuSourceChanged";

        public const string SubtitleFileChanged = "SubtitleFileChanged";
    }
}
