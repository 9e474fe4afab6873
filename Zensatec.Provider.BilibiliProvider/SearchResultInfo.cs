/*
 * Plain data classes that Newtonsoft.Json fills from the proxy's JSON search reply in the non-XML
 * branch of Search. Of all these members, Search reads only the result list and, in each Result,
 * type, title, arcurl, pic, description and video_review.
 */
using System.Collections.Generic;

namespace Zensatec.Provider.BilibiliProvider
{
    public class Property
    {
        public int MaxResult { get; set; }
        public string QueryKeywords { get; set; }
        public string Keywords { get; set; }
        public string usage { get; set; }
    }

    /// <summary>
    /// One search hit; Search keeps only entries whose type is "video".
    /// </summary>
    public class Result
    {
        public string type { get; set; }
        /// <summary>
        /// Typed as object, so this member accepts whatever JSON value type the reply holds.
        /// </summary>
        public object id { get; set; }
        public string author { get; set; }
        public object mid { get; set; }
        public int spid { get; set; }
        public string pic { get; set; }
        public string thumb { get; set; }
        public int ischeck { get; set; }
        public string typename { get; set; }
        public string typeurl { get; set; }
        public string title { get; set; }
        public string tag { get; set; }
        public string description { get; set; }
        public object pubdate { get; set; }
        public int postdate { get; set; }
        public int lastupdate { get; set; }
        public int click { get; set; }
        public int favourite { get; set; }
        public int attention { get; set; }
        public int count { get; set; }
        public int bgmcount { get; set; }
        public int spcount { get; set; }
        public int season_id { get; set; }
        public int is_bangumi { get; set; }
        public string arcurl { get; set; }
        public string aid { get; set; }
        public string arcrank { get; set; }
        public string play { get; set; }
        /// <summary>
        /// Kept as a string and converted with Convert.ToInt32 in Search; a null value gives 0,
        /// while non-numeric text throws.
        /// </summary>
        public string video_review { get; set; }
        public string favorites { get; set; }
        public string review { get; set; }
    }

    /// <summary>
    /// Root of the JSON search reply; the paging and count fields are deserialized but not used by
    /// Search.
    /// </summary>
    public class SearchResultInfo
    {
        public int code { get; set; }
        public Property property { get; set; }
        public int page { get; set; }
        public int numPages { get; set; }
        public int total { get; set; }
        public int numResults { get; set; }
        public int pagesize { get; set; }
        /// <summary>
        /// A reply without a result array leaves this null, and the Where call in Search then
        /// throws.
        /// </summary>
        public List<Result> result { get; set; }
    }

}
