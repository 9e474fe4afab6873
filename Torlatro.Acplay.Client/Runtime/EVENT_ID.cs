namespace Torlatro.Acplay.Client.Runtime
{
    /// <summary>
    /// Event names raised by the pages.
    /// </summary>
    public static class EVENT_ID
    {
        public const string NAVIGATE_AWAY_FROM_PLAY = "NAVIGATE_AWAY_FROM_PLAY";
    }
}
