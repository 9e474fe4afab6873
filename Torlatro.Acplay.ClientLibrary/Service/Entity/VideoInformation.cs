namespace Torlatro.Acplay.ClientLibrary.Service.Entity
{
    /// <summary>
    /// What the service matches a video file by.
    /// </summary>
    public class VideoInformation
    {
        public string FileName { get; set; }

        /// <summary>
        /// Lowercase hex MD5 of the file's first 16 MB (zero-padded), or 32 zeros when only the name is known.
        /// </summary>
        public string Hash { get; set; }

        public long FileSize { get; set; }
    }
}
