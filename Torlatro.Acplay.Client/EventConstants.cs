namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// Event names the main window listens to and raises. Each value equals the name the other
    /// side uses.
    /// </summary>
    public static class EventConstants
    {
        /// <summary>Raised by VideoPlayerViewModel as "VideoSizeChanged".</summary>
        public const string PlayerVideoSizeChanged = "VideoSizeChanged";

        /// <summary>MessageBoxEvent.Identify.</summary>
        public const string MessageBoxRequested = "MessageBox";

        /// <summary>Also raised as Events.AppEventTypes.BackgroundChanged.</summary>
        public const string BackgroundImageChanged = "BackgroundImageChanged";

        public const string ConfigurationSaveRequested = "ConfigurationSaveRequested";
    }
}
