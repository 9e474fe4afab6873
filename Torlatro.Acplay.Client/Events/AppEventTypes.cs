namespace Torlatro.Acplay.Client.Events
{
    /// <summary>
    /// Event names raised by the settings pages.
    /// </summary>
    public static class AppEventTypes
    {
        /// <summary>Handled by MainWindow as EventConstants.BackgroundImageChanged.</summary>
        public const string BackgroundChanged = EventConstants.BackgroundImageChanged;
    }
}
