namespace Torlatro.Acplay.Client.Runtime
{
    /// <summary>
    /// Addresses of the web pages the program shows.
    /// </summary>
    public static class PageOfficialWebSite
    {
        public enum HtmlLocation
        {
            /// <summary>The news page on the home page.</summary>
            TraceList
        }

        private const string Site = "http://www.videoplayer.example/";

        public static string GetPageSource(HtmlLocation location)
        {
            return Site + location.ToString().ToLowerInvariant();
        }
    }
}
