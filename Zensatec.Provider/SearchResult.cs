namespace Zensatec.Provider
{
    /// <summary>
    /// One video or episode found on a site. A collection lists its episodes through
    /// ICommentProvider.GetSubResults.
    /// </summary>
    public class SearchResult
    {
        public string Title { get; set; }

        public string Url { get; set; }

        public string ImageUrl { get; set; }

        public string Details { get; set; }

        public int CommentCount { get; set; }

        public int SortOrder { get; set; }

        public bool IsCollection { get; set; }

        public ICommentProvider Provider { get; set; }
    }
}
