/*
 * Types for searching the service by name: SearchType picks the kind of title, and a
 * SearchResponse lists the matching Animes, each with its Episodes, read from the service's JSON
 * by property name.
 */
namespace Torlatro.Acplay.ClientLibrary.Service.Entity
{
    public enum SearchType
    {
        Anime,
        OVA
    }

    public class SearchResponse
    {
        public Anime[] Animes { get; set; }

        /// <summary>
        /// The service cut the list short.
        /// </summary>
        public bool HasMore { get; set; }
    }

    public class Anime
    {
        public string Title { get; set; }

        public int Type { get; set; }

        public Episode[] Episodes { get; set; }
    }

    public class Episode
    {
        public int Id { get; set; }

        public string Title { get; set; }
    }
}
