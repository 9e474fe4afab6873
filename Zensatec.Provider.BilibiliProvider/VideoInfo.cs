using System.Collections.Generic;

namespace Zensatec.Provider.BilibiliProvider
{
    /// <summary>
    /// The proxy's reply about one part of a video: its comment id, the number of parts and, when
    /// it has them, the parts' names by number.
    /// </summary>
    public class VideoInfo
    {
        public string cid { get; set; }
        public int pages { get; set; }
        public Dictionary<string, string> parts { get; set; }
    }
}
