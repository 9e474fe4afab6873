namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// Event names the player control listens to. Each value equals the name the other side uses.
    /// </summary>
    public static class EventNames
    {
        /// <summary>Raised by VideoPlayerViewModel as "ShowNotify".</summary>
        public const string ShowOnScreenText = "ShowNotify";

        /// <summary>PageTabItem.Identify.</summary>
        public const string UiExpand = "Content_Cache";

        public const string UiClosed = "UiClosed";
    }
}
