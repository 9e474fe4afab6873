namespace AcplayApi.ClientLibrary
{
    /// <summary>
    /// Event names of the window's title-bar commands.
    /// </summary>
    public static class EventHeaders
    {
        /// <summary>
        /// VideoPlayerViewModel raises this event as StringLookup.GetString(10822), which gives the
        /// id as text.
        /// </summary>
        public const string RequestScreenCapture = "10822";
    }
}
