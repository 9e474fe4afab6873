using System.Collections.Generic;

namespace Zensatec.Download
{
    /// <summary>
    /// Creates the downloads of one kind of link.
    /// </summary>
    public interface IDownloadEngine
    {
        void Initialize(string workingFolder, Dictionary<string, string> settings);

        /// <summary>
        /// Returns null when the download cannot be created.
        /// </summary>
        IDownloader CreateDownloader(string url, string downloadPath, Dictionary<string, string> settings);

        bool CheckValid(string url);

        string GetIdentify(string url);

        void UnRegister(IDownloader downloader);
    }
}
