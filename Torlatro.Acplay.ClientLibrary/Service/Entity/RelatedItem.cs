namespace Torlatro.Acplay.ClientLibrary.Service.Entity
{
    /// <summary>
    /// A third-party comment source of an episode.
    /// </summary>
    public class RelatedItem
    {
        /// <summary>
        /// The provider's name (its ToString()).
        /// </summary>
        public string Provider { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Seconds the source's comments are moved by.
        /// </summary>
        public float Shift { get; set; }
    }
}
