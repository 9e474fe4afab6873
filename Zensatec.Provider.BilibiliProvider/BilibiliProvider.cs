/*
 * Fetches Bilibili search results, video page lists and comment XML through a proxy service and
 * turns them into the host's SearchResult and DmItem objects. The methods chain by URL: Search
 * yields collection results, GetSubResults expands one into a result per page, and GetComments
 * loads the comments of a page URL. GetHash, GetSubResults and GetComments all reduce a URL to an
 * id and page with GetIdAndPage. Each proxy reply may be XML or JSON, told apart by whether it
 * contains "<?xml", and every network method has a branch for each. HttpClientFactory and
 * Configuration must be set before any network method runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Torlatro.DmEngine;
using Newtonsoft.Json;

namespace Zensatec.Provider.BilibiliProvider
{
    /// <summary>
    /// Exported through MEF under ICommentProvider, so a composition container can find this
    /// provider without a direct reference.
    /// </summary>
    [Export(typeof(ICommentProvider))]
    public class BilibiliProvider : ICommentProvider
    {
        /// <summary>
        /// Configuration key for an optional access token; when present and non-null, GetSubResults
        /// and GetComments append it as the "key" query parameter.
        /// </summary>
        private const string TOKEN_KEY = "BilibiliAccessToken";
        /// <summary>
        /// {0} receives the keyword after Uri.EscapeDataString.
        /// </summary>
        private const string SEARCH_URL = "http://proxy-service.example/search/{0}";
        /// <summary>
        /// {0} is the video id and {1} the page number; list=1 asks for the page listing, while
        /// GetComments uses the same path with list=0.
        /// </summary>
        private const string PARSE_URL = "http://proxy-service.example/av/{0}/{1}?list=1";

        public override string ToString()
        {
            return DisplayName;
        }

        public int Version
        {
            get { return 20150601; }
        }

        /// <summary>
        /// Example: ".../video/av123/index_4.html" gives "b-123-4", and ".../video/av123" gives
        /// "b-123-1" because a missing page defaults to 1.
        /// </summary>
        public string GetHash(string url)
        {
            string vid, vpage;
            GetIdAndPage(url, out vid, out vpage);
            return "b-" + vid + "-" + vpage;
        }

        public bool CheckUrl(string url)
        {
            // A local path is accepted only if it does not start with "http", ends in ".xml" in
            // any case, exists, and contains one of the Bilibili comment markers; the file is read
            // only after the cheaper checks pass.
            if (!url.StartsWith("http")
                && url.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase)
                && File.Exists(url)
                && IsBilibiliXml(url))
            {
                return true;
            }
            // The pattern is not anchored, so a URL containing a matching part anywhere is
            // accepted, with or without the index_N.html suffix.
            return Regex.IsMatch(url,
                                 @"http://www\.bilibili\.(tv|com)/video\/av(?<aid>[0-9]+)(/index_(?<page>[0-9]+)\.html)?",
                                 RegexOptions.IgnoreCase);
        }

        private bool IsBilibiliXml(string filePath)
        {
            var content = File.ReadAllText(filePath);
            return content.Contains("<source>k-v</source>") ||
                   content.Contains("<chatserver>");
        }

        public string DisplayName
        {
            get { return "Bilibili.com"; }
        }

        public IHttpClientFactory HttpClientFactory { get; set; }

        public Dictionary<string, string> Configuration { get; set; }

        public async Task<SearchResult[]> Search(SearchConditions condition)
        {
            var itemList = new List<SearchResult>();
            var searchUrl = String.Format(SEARCH_URL, Uri.EscapeDataString(condition.Keyword));
            // Configuration is not read here, so only HttpClientFactory must be set for a search.
            var client = HttpClientFactory.GetHttpClient();
            SetUserAgent(client);
            var resultString = await client.GetStringAsync(searchUrl);

            itemList = new List<SearchResult>();
            if (resultString.Contains("<?xml"))
            {
                resultString = this.ReplaceLowOrderAsciiCharacters(resultString);
                var doc = new XmlDocument();
                doc.LoadXml(resultString);

                var searchOrder = 0;
                // Only data nodes whose type is "video" become results, and SortOrder counts them
                // in document order starting at 0.
                doc.SelectNodes("/info/result/data").Cast<XmlNode>().Where(node => node.SelectSingleNode("type").InnerText == "video").
                ToList().ForEach(data =>
                {
                    var searchItem = new SearchResult
                    {
                        Title = data.SelectSingleNode("title").InnerText,
                        Url = data.SelectSingleNode("arcurl").InnerText,
                        ImageUrl = data.SelectSingleNode("pic").InnerText,
                        Details = data.SelectSingleNode("description").InnerText,
                        CommentCount = Convert.ToInt32(data.SelectSingleNode("video_review").InnerText),
                        SortOrder = searchOrder,
                        IsCollection = true,
                        Provider = this
                    };
                    // The comment count is capped, so a video_review of 4521 is reported as 3000.
                    if (searchItem.CommentCount > 3000)
                    {
                        searchItem.CommentCount = 3000;
                    }
                    ++searchOrder;
                    itemList.Add(searchItem);
                });
            }
            else
            {
                SearchResultInfo searchResult = JsonConvert.DeserializeObject<SearchResultInfo>(resultString);
                // The index passed by Select counts only the entries that passed the video filter,
                // so SortOrder is 0, 1, 2 over videos alone.
                itemList.AddRange(searchResult.result.Where(sr => sr.type == "video")
                    .Select((t, order) => new SearchResult
                    {
                        Title = t.title,
                        Url = t.arcurl,
                        ImageUrl = t.pic,
                        Details = t.description,
                        CommentCount = Convert.ToInt32(t.video_review),
                        SortOrder = order,
                        IsCollection = true,
                        Provider = this
                    }));
            }
            

            return itemList.ToArray();
        }

        public async Task<SearchResult[]> GetSubResults(SearchResult collectionResult)
        {
            var client = HttpClientFactory.GetHttpClient();
            SetUserAgent(client);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            string vid, vpage;
            GetIdAndPage(collectionResult.Url, out vid, out vpage);
            var searchUrl = string.Format(PARSE_URL, vid, vpage);

            // Configuration must be non-null here; a key that is present but null adds no token.
            if (Configuration.ContainsKey(TOKEN_KEY) && Configuration[TOKEN_KEY] != null)
            {
                searchUrl += "&key=" + Uri.EscapeDataString(Configuration[TOKEN_KEY]);
            }
            var resultString = await client.GetStringAsync(searchUrl);
            // The proxy reports a permission failure as text in the body, so the check is on the
            // string rather than on the HTTP status.
            if (resultString.Contains("no perm error"))
            {
                throw new NeedLoginException("bilibili");
            }

            var pages = 0;
            VideoInfo tempResult = null;
            if (resultString.Contains("<?xml"))
            {
                var m = Regex.Match(resultString, @"<pages>(?<p>\d+)</pages>", RegexOptions.IgnoreCase);
                // If the XML has no pages element, the group value is empty and int.Parse throws.
                pages = int.Parse(m.Groups["p"].Value);
            }
            else
            {
                tempResult = JsonConvert.DeserializeObject<VideoInfo>(resultString);
                pages = tempResult.pages;
            }

            var itemList = new List<SearchResult>(pages);
            // A JSON reply with a parts collection yields one result per entry, titled by the
            // entry's value with its key as the page number; otherwise results are numbered from
            // the page count.
            if (tempResult != null && tempResult.parts != null)
            {
                itemList.AddRange(tempResult.parts.Select(part => new SearchResult
                {
                    Title = part.Value,
                    Url = "http://www.bilibili.com/video/av" + vid + "/index_" + part.Key + ".html",
                    Provider = this,
                    IsCollection = false
                }));
            }
            else
            {
                // Example: with 3 pages, i = 1 gives the title " (2/3) " plus the collection title
                // and the URL index_2.html; with one page the title is left unprefixed, and with 0
                // pages the array is empty.
                for (var i = 0; i < pages; ++i)
                {
                    itemList.Add(new SearchResult
                    {
                        Title = (pages != 1 ? (" (" + (i + 1).ToString(CultureInfo.InvariantCulture) + "/" + pages + ") ") : "") + collectionResult.Title,
                        Url = "http://www.bilibili.com/video/av" + vid + "/index_" + (i + 1) + ".html",
                        Provider = this,
                        IsCollection = false
                    });
                }
            }

            return itemList.ToArray();
        }

        private static void GetIdAndPage(string searchResultUrl, out string vid, out string vpage)
        {
            // No match leaves both groups empty, so vid becomes "" while vpage still falls back to
            // "1".
            var m = Regex.Match(searchResultUrl,
                @"http://www\.bilibili\.(tv|com)/video\/av(?<aid>[0-9]+)(/index_(?<page>[0-9]+)\.html)?");
            vid = m.Groups["aid"].Value;
            // An unmatched named group has an empty Value, so the fallback below is what turns a
            // URL without index_N.html into page "1".
            vpage = (m.Groups["page"] != null) ? m.Groups["page"].Value : "1";

            if (string.IsNullOrWhiteSpace(vpage))
            {
                vpage = "1";
            }
        }

        private static void SetUserAgent(HttpClient client)
        {
        }

        public async Task<List<DmItem>> GetComments(string searchResultUrl)
        {
            string vid, vpage;
            GetIdAndPage(searchResultUrl, out vid, out vpage);
            var jsonUrl = String.Format("http://proxy-service.example/av/{0}/{1}?list=0", vid, vpage);
            if (Configuration.ContainsKey(TOKEN_KEY) && Configuration[TOKEN_KEY] != null)
            {
                jsonUrl += "&key=" + Configuration[TOKEN_KEY];
            }
            var client = HttpClientFactory.GetHttpClient();
            SetUserAgent(client);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            var jsonString = await client.GetStringAsync(jsonUrl);

            // Both permission and key errors come back as body text and are turned into
            // NeedLoginException so the host can ask for a login.
            if (jsonString.Contains("no perm error") || jsonString.Contains("access key error"))
            {
                throw new NeedLoginException("bilibili");
            }

            var resultString = "";
            VideoInfo jsonVideoInfo = null;
            if (jsonString.Contains("<?xml"))
            {
                // Only the cid is needed from an XML reply; if no cid element exists the match
                // value is empty and the comment URL is built without an id.
                jsonVideoInfo = new VideoInfo()
                {
                    cid = Regex.Match(jsonString, @"(?<=<cid>)\d+(?=</cid>)", RegexOptions.IgnoreCase).Value
                };
            }
            else
            {
                jsonVideoInfo = JsonConvert.DeserializeObject<VideoInfo>(jsonString);
            }

            // The loop makes at most two attempts: a failure on the first is swallowed and
            // retried, and a failure on the second is rethrown. Parse errors count as failures
            // too, because ParseInputString runs inside the try.
            for (int i = 1;;i++)
            {
                try
                {
                    resultString = await client.GetStringAsync("http://comment.bilibili.cn/" + jsonVideoInfo.cid + ".xml");
                    return await ParseInputString(resultString);
                }
                catch
                {
                    if (i == 2)
                        throw;
                }
            }
        }
        public async Task<List<DmItem>> ParseInputString(string input)
        {
            List<DmItem> target = new List<DmItem>();
            var doc = new XmlDocument();
            input = this.ReplaceLowOrderAsciiCharacters(input);
            input = this.FixXmlElement(input);
            doc.LoadXml(input);
            // Comment XML must have a root element named "i"; each child named "d" (compared
            // without case) is one comment, and other children are skipped.
            XmlNodeList xmllist = doc.SelectSingleNode("i").ChildNodes;

            foreach (XmlNode item in xmllist)
            {
                if (item.Name.Equals("d", StringComparison.CurrentCultureIgnoreCase))
                {
                    string attribute = ((XmlElement)item).GetAttribute("p");
                    // The p attribute must hold at least eight comma-separated fields, or an index
                    // below will be out of range; field 5 is not read.
                    string[] fields = attribute.Split(new char[] { ',' });
                    DmItem dmItem = new DmItem();
                    dmItem.Provider = this.DisplayName;
                    // Time is parsed with the invariant culture so a decimal point is read the
                    // same under every locale.
                    dmItem.Time = float.Parse(fields[0], CultureInfo.InvariantCulture);
                    int mode = int.Parse(fields[1]);
                    // Any mode other than the integer values of TextMode.Bottom and TextMode.Top
                    // is shown as Normal scrolling text.
                    if (mode != (int)TextMode.Bottom && mode != (int)TextMode.Top)
                    {
                        mode = (int)TextMode.Normal;
                    }
                    switch (mode)
                    {
                        case (int)TextMode.Bottom:
                            dmItem.Mode = TextMode.Bottom;
                            break;
                        case (int)TextMode.Top:
                            dmItem.Mode = TextMode.Top;
                            break;
                        default:
                            dmItem.Mode = TextMode.Normal;
                            break;
                    }
                    dmItem.Size = int.Parse(fields[2]);
                    dmItem.Color = int.Parse(fields[3]);
                    dmItem.Timestamp = int.Parse(fields[4]);
                    dmItem.Pool = 0;
                    // The prefix keeps Bilibili user ids apart from those of other providers.
                    dmItem.UserID = "[BiliBili]" + fields[6];
                    dmItem.ID = long.Parse(fields[7]);
                    dmItem.Message = item.InnerText;
                    target.Add(dmItem);
                }
            }
            return target;
        }

        /// <summary>
        /// A reply that does not end with "&lt;/i&gt;" (trailing whitespace aside) is treated as cut
        /// off inside a "d" element and has both tags appended.
        /// </summary>
        private string FixXmlElement(string input)
        {
            // The trimmed text is returned in both cases, so trailing whitespace never reaches
            // LoadXml.
            input = input.TrimEnd();
            if (!input.EndsWith("</i>"))
            {
                return input + "</d></i>";
            }
            return input;
        }
    }
}
