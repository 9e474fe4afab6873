namespace Torlatro.Acplay.ClientLibrary.Service.Entity
{
    public enum UpdateChannel
    {
        Stable = 0,
        Beta = 1
    }

    public class CheckUpdateResult
    {
        public bool HasNewVersion { get; set; }

        public string NewVersion { get; set; }

        /// <summary>
        /// The update package (zip) the program downloads.
        /// </summary>
        public string UpdatePackage { get; set; }

        /// <summary>
        /// The page the user downloads the new version from.
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// The wiki page of the release notes.
        /// </summary>
        public string MainPage { get; set; }
    }

    /// <summary>
    /// A plug-in file newer than the installed one.
    /// </summary>
    public class ProviderUpdateInfo
    {
        public string FileName { get; set; }

        public string Url { get; set; }
    }

    public class AnnouncementResponse
    {
        public UrlAnnouncement[] UrlAnnouncements { get; set; }
    }

    public class UrlAnnouncement
    {
        public string Text { get; set; }

        public string Href { get; set; }

        public string AnchorText { get; set; }
    }
}
