namespace Zensatec.Download
{
    /// <summary>
    /// State of a download, stored by name in the download centre's task list.
    /// </summary>
    public enum DownloadState
    {
        Stopped,
        Paused,
        Downloading,
        Seeding,
        Hashing,
        Stopping,
        Error,
        Fetch
    }
}
