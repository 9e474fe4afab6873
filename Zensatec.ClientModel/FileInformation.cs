using System.IO;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Zensatec.ClientModel
{
    /// <summary>
    /// A media file as the matching knows it: its path, and the size and hash once computed.
    /// </summary>
    public class FileInformation
    {
        public string FilePath { get; set; }

        public long FileSize { get; set; }

        public string Hash { get; set; }

        /// <summary>
        /// What the service is told of the file. The name is the path's last part, so a bare name gives itself back.
        /// </summary>
        public VideoInformation ToVideoInformation()
        {
            return new VideoInformation
            {
                FileName = Path.GetFileName(FilePath ?? ""),
                Hash = Hash,
                FileSize = FileSize
            };
        }
    }
}
