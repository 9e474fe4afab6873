using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torlatro.DmEngine;

namespace Zensatec.Provider.AcfunProvider
{
    /// <summary>
    /// Reads the comments of a bangumi's episodes. A bangumi page is
    /// "http://www.acfun.tv/bangumi/&lt;bangumiId&gt;" and an episode that page plus "/&lt;danmakuId&gt;".
    /// The stored user name and password go with every request.
    /// </summary>
    [Export(typeof(ICommentProvider))]
    public class AcfunProvider : ICommentProvider
    {
        private const string USERNAME_KEY = "AcfunUsername";
        private const string PASSWORD_KEY = "AcfunPassword";
        private const string PAGE_REGEX = @"https?://www\.acfun\.tv/bangumi/(?<id>[0-9]+)(/(?<danmakuId>[^/?#]+))?";
        private const string LIST_URL = "http://www.acfun.tv/bangumi/list?bangumiId={0}&pageNo={1}";
        private const string COMMENT_URL = "http://www.acfun.tv/danmaku/list?danmakuId={0}";

        public override string ToString()
        {
            return DisplayName;
        }

        public int Version
        {
            get { return 20150601; }
        }

        /// <summary>
        /// "a-" plus the bangumi id and the episode's danmakuId, e.g. "a-42-42001".
        /// </summary>
        public string GetHash(string url)
        {
            var m = Regex.Match(url, PAGE_REGEX, RegexOptions.IgnoreCase);
            return "a-" + m.Groups["id"].Value + "-" + m.Groups["danmakuId"].Value;
        }

        public bool CheckUrl(string url)
        {
            return Regex.IsMatch(url, PAGE_REGEX, RegexOptions.IgnoreCase);
        }

        public string DisplayName
        {
            get { return "AcFun.tv"; }
        }

        public IHttpClientFactory HttpClientFactory { get; set; }

        public Dictionary<string, string> Configuration { get; set; }

        /// <summary>
        /// The site is not searched: the task fails, and the host's search skips it.
        /// </summary>
        public async Task<SearchResult[]> Search(SearchConditions condition)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The episodes of a bangumi page, read from its listing page by page.
        /// </summary>
        public async Task<SearchResult[]> GetSubResults(SearchResult collectionResult)
        {
            var id = Regex.Match(collectionResult.Url, PAGE_REGEX, RegexOptions.IgnoreCase).Groups["id"].Value;
            var client = HttpClientFactory.GetHttpClient();
            var itemList = new List<SearchResult>();
            AcfunBangumiPage page;
            var pageNo = 1;
            do
            {
                var json = await client.GetStringAsync(string.Format(LIST_URL, id, pageNo++) + Credentials());
                page = JsonConvert.DeserializeObject<AcfunBangumiPage>(json);
                itemList.AddRange(page.data.list.Select(item => new SearchResult
                {
                    Title = item.title,
                    Url = "http://www.acfun.tv/bangumi/" + id + "/" + item.danmakuId,
                    Provider = this,
                    IsCollection = false
                }));
            } while (pageNo <= page.data.totalPage);
            return itemList.ToArray();
        }

        /// <summary>
        /// The site answers 401 to a visitor who isn't signed in where the comments need it.
        /// </summary>
        public async Task<List<DmItem>> GetComments(string searchResultUrl)
        {
            var danmakuId = Regex.Match(searchResultUrl, PAGE_REGEX, RegexOptions.IgnoreCase).Groups["danmakuId"].Value;
            var response = await HttpClientFactory.GetHttpClient().GetAsync(string.Format(COMMENT_URL, Uri.EscapeDataString(danmakuId)) + Credentials());
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new NeedLoginException("acfun");
            }
            response.EnsureSuccessStatusCode();
            return await ParseInputString(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// A JSON list of AcfunCommentItem: "c" is "time,colour,mode,user" and "m" the message.
        /// Modes other than bottom and top are shown as scrolling.
        /// </summary>
        public async Task<List<DmItem>> ParseInputString(string input)
        {
            return JsonConvert.DeserializeObject<List<AcfunCommentItem>>(input).Select(comment =>
            {
                var fields = comment.c.Split(',');
                var mode = (TextMode)int.Parse(fields[2]);
                return new DmItem
                {
                    Provider = DisplayName,
                    Time = float.Parse(fields[0], CultureInfo.InvariantCulture),
                    Color = int.Parse(fields[1]),
                    Mode = mode == TextMode.Bottom || mode == TextMode.Top ? mode : TextMode.Normal,
                    UserID = "[Acfun]" + fields[3],
                    Message = comment.m
                };
            }).ToList();
        }

        /// <summary>
        /// The stored user name and password as query values, or nothing when no one is signed in.
        /// </summary>
        private string Credentials()
        {
            if (Configuration.ContainsKey(USERNAME_KEY) && !string.IsNullOrEmpty(Configuration[USERNAME_KEY]))
            {
                return "&username=" + Uri.EscapeDataString(Configuration[USERNAME_KEY])
                       + "&password=" + Uri.EscapeDataString(Configuration[PASSWORD_KEY]);
            }
            return "";
        }
    }

    /// <summary>
    /// Shape of one episode entry in a paged listing; property names stay lower-case so
    /// Newtonsoft.Json binds them to the JSON keys without attributes.
    /// </summary>
    public class BangumiListItem
    {
        public int id { get; set; }
        public string title { get; set; }
        public int bangumiId { get; set; }
        public string danmakuId { get; set; }
        public string sourceType { get; set; }
        public string sourceId { get; set; }
        public string sourceTypeBackup { get; set; }
        public string sourceIdBackup { get; set;}
        public int sort { get; set; }
        public int sortLogic { get; set; }
        public string urlWeb { get; set; }
        public string urlMobile { get; set; }
        public int startTime { get; set; }
        public string url { get; set; }
        public int time { get; set; }
    }

    public class BangumiPageData
    {
        public int pageNo { get; set; }
        public int totalPage { get; set; }
        public int pageSize { get; set; }
        public int totalCount { get; set; }
        public List<BangumiListItem> list { get; set; }
    }

    /// <summary>
    /// Top-level envelope; check success or status before reading data, which may be null.
    /// </summary>
    public class AcfunBangumiPage
    {
        public int status { get; set; }
        public string msg { get; set; }
        public BangumiPageData data { get; set; }
        public bool success { get; set; }
    }

    public class AcfunCommentItem
    {
        /// <summary>
        /// Named after the keys of the site's JSON: c is "time,colour,mode,user", m the message.
        /// </summary>
        public string c { get; set; }
        public string m { get; set; }
        /// <summary>
        /// Typed object so any JSON score form deserializes without failing; callers must inspect
        /// its runtime type before use.
        /// </summary>
        public object score { get; set; }
    }
}
