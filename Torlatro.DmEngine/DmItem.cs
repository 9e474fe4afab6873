namespace Torlatro.DmEngine
{
    /// <summary>
    /// One comment: where it comes from, when and how it is shown, and who sent it.
    /// A comment that says nothing of its look scrolls, in white, at size 25.
    /// </summary>
    public class DmItem
    {
        public DmItem()
        {
            Mode = TextMode.Normal;
            Color = 0xFFFFFF;
            Size = 25;
        }

        public string Provider { get; set; }

        /// <summary>
        /// Seconds from the start of the video.
        /// </summary>
        public float Time { get; set; }

        public TextMode Mode { get; set; }

        public int Size { get; set; }

        /// <summary>
        /// 0xRRGGBB.
        /// </summary>
        public int Color { get; set; }

        public int Timestamp { get; set; }

        public int Pool { get; set; }

        public string UserID { get; set; }

        public long ID { get; set; }

        public string Message { get; set; }
    }
}
