/*
 * Exported through MEF as an ICommentProvider, this class fetches and parses comments from
 * tucao.cc. Search calls the site's XML search API and maps each hit to a play-page URL.
 * GetSubResults splits a multi-part hit into URLs ending in a 1-based "#n". GetHash and
 * GetComments read those URLs with the same pattern, turning the id and 0-based part into a key or
 * a comment request. ParseInputString turns the returned XML into DmItem objects.
 * HttpClientFactory must be set before any network call.
 */
using Torlatro.DmEngine;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using Zensatec.Provider;

namespace Zensatec.Provider.TucaoProvider
{
    /// <summary>
    /// The MEF export lets a composition container discover and build this class as an
    /// ICommentProvider.
    /// </summary>
    [Export(typeof(ICommentProvider))]
    public class TucaoProvider : ICommentProvider
    {
        private const string APP_KEY = "YOUR_TUCAO_API_KEY";

        #region ICommentProvider 成员

        public override string ToString()
        {
            return this.DisplayName;
        }

        public int Version
        {
            get { return 20150514; }
        }

        public string GetHash(string url)
        {
            #region one episode
            // The lookbehind keeps the host out of the match. The optional "/#n" or "#n" suffix
            // gives the part number.
            var hashid_reg = @"(?<=http://www\.tucao\.(cc|tv)/play/h)(?<id>\d+)(/?#(?<part>\d+))?";
            var hashid_m = Regex.Match(url, hashid_reg, RegexOptions.IgnoreCase);
            var id = hashid_m.Groups["id"].Value;
            // Part numbers in URLs are 1-based, so "#2" becomes part 1, and a URL without a suffix
            // is part 0.
            var part = hashid_m.Groups["part"].Success ? (int.Parse(hashid_m.Groups["part"].Value)-1) : 0;
            string hash = "c-" + id + "-" + part;
            #endregion
            return hash;
        }

        public bool CheckUrl(string url)
        {
            //match local files
            if (!url.StartsWith("http") && url.EndsWith(".xml",StringComparison.CurrentCultureIgnoreCase) && System.IO.File.Exists(url))
            {
                if (this.IsTucaoXml(url))
                {
                    return true;
                }
            }
            //match webpages
            var hashid_reg = @"http://www\.tucao\.(cc|tv)/play/h\d+";
            // The pattern is not anchored, so a page URL with a trailing "#n" part suffix still
            // matches.
            return Regex.IsMatch(url, hashid_reg, RegexOptions.IgnoreCase);
        }

        private bool IsTucaoXml(string filePath)
        {
            var content = File.ReadAllText(filePath);
            // This reads the whole file. It needs at least one single-quoted d element whose p
            // holds five comma-separated numbers; only the first may have one decimal digit.
            return Regex.IsMatch(content, @"<d p='\d+(?:\.\d)?,\d+,\d+,\d+,\d+'>", RegexOptions.IgnoreCase);
        }

        public string DisplayName
        {
            get { return "Tucao.cc"; }
        }

        public IHttpClientFactory HttpClientFactory { get; set; }

        public Dictionary<string, string> Configuration { get; set; }

        public async Task<SearchResult[]> Search(SearchConditions condition)
        {
            // Asks for page 1 only, 10 items sorted by views, with the keyword URI-escaped.
            var apiUrl = "http://www.tucao.cc/api_v2/search.php?type=xml&apikey=" + APP_KEY + "&page=1&pagesize=10&order=views&q=" + Uri.EscapeDataString(condition.Keyword);
            var resultXml = await this.HttpClientFactory.GetHttpClient().GetStringAsync(apiUrl);
            var response = new Serializer<TucaoSearchResponse>().DeserializeFromString(resultXml);
            var resultCollection = new List<SearchResult>();
            int searchOrder = 1;

            // If the response has no result or no data, the method returns an empty array rather
            // than throwing.
            if (response.Result != null && response.Result.DataCollection != null)
            {
                var results = response.Result.DataCollection.ToList();
                results.ForEach((data) =>
                {
                    resultCollection.Add(new SearchResult()
                    {
                        Url = "http://www.tucao.cc/play/h" + data.HId,
                        Title = data.Title,
                        Details = data.Description,
                        Provider = this,
                        SortOrder = searchOrder++,
                        IsCollection = data.PartCount > 1,
                        CommentCount = data.CommentCount,
                        ImageUrl = data.ImageUrl
                    });
                });
            }

            return resultCollection.ToArray();
        }

        /// <summary>
        /// 分集获取
        /// </summary>
        /// <param name="collectionResult"></param>
        /// <returns></returns>
        public async Task<SearchResult[]> GetSubResults(SearchResult collectionResult)
        {
            // The hid is taken from the URL that Search built.
            var hid = Regex.Match(collectionResult.Url, @"(?<=http://www\.tucao\.cc/play/h)\d+").Value;
            var apiUrl = "http://www.tucao.cc/api_v2/view.php?type=xml&apikey=" + APP_KEY + "&hid=" + hid;
            var iteminfoStr = await this.HttpClientFactory.GetHttpClient().GetStringAsync(apiUrl);

            var doc = XDocument.Parse(iteminfoStr);
            int partCounter = 1;
            // Each title under video/data becomes one part. ToArray enumerates once in document
            // order, so partCounter gives "#1", "#2", and so on, matching what GetHash and
            // GetComments expect.
            return doc.XPathSelectElements("/info/result/video/data/title").Select(x => new SearchResult()
            {
                Title = "(" + x.Value + ") " + collectionResult.Title,
                Url = collectionResult.Url + "#" + (partCounter++),
                Provider = this,
                IsCollection = false,
            }).ToArray();

        }

        /// <summary>
        /// 获取弹幕
        /// </summary>
        /// <param name="searchResultUrl"></param>
        /// <returns></returns>
        public async Task<List<DmItem>> GetComments(string searchResultUrl)
        {
            #region one episode
            var hashid_reg = @"(?<=http://www\.tucao\.(cc|tv)/play/h)(?<id>\d+)(/?#(?<part>\d+))?";
            var hashid_m = Regex.Match(searchResultUrl, hashid_reg, RegexOptions.IgnoreCase);
            var id = hashid_m.Groups["id"].Value;
            // The id must have at least two digits, or Substring throws.
            var prefix = id.Substring(0, 2);
            var part = hashid_m.Groups["part"].Success ? (int.Parse(hashid_m.Groups["part"].Value)-1) : 0;
            var commentApi = "http://www.tucao.cc/index.php?m=mukio&c=index&a=init&playerID={0}-{1}-1-{2}&r={3}";
            // With id "4001234" and "#2", playerID becomes "40-4001234-1-1". Random.Next(100, 999)
            // yields 100 to 998 as the r value.
            var commentUrl = string.Format(commentApi, prefix, id, part, new Random().Next(100, 999));
            var xml = await this.HttpClientFactory.GetHttpClient().GetStringAsync(commentUrl);
            var comment = await this.ParseInputString(xml);
            #endregion
            return comment;
        }

        public async Task<List<DmItem>> ParseInputString(string input)
        {
            var items = new List<DmItem>();
            var xml = new XmlDocument();
            // With no resolver, external references in the downloaded XML are not fetched.
            xml.XmlResolver = null;
            // Both clean-up passes run before LoadXml, so stray control characters or bare "&" do
            // not make parsing throw.
            input = this.ReplaceLowOrderAsciiCharacters(input);
            input = FixXmlElement(input);
            xml.LoadXml(input);
            var rnd = new Random(Environment.TickCount);
            // The root element must be "i". Child nodes that are not "d" elements are skipped.
            var itemNode = xml.SelectSingleNode("i").ChildNodes;
            foreach (XmlNode node in itemNode)
            {
                if (node.Name.Equals("d", StringComparison.CurrentCultureIgnoreCase))
                {
                    var attr = (node as XmlElement).GetAttribute("p");
                    // The p fields are time, mode, size, color and timestamp. Fewer than five
                    // fields or a non-numeric field makes the parse throw.
                    var attrArray = attr.Split(',');
                    var item = new DmItem
                    {
                        Provider = DisplayName,
                        Time = float.Parse(attrArray[0], CultureInfo.InvariantCulture)
                    };
                    int mode = int.Parse(attrArray[1]);
                    // Any mode other than Bottom or Top is treated as Normal, so the switch only
                    // ever sees those three values.
                    if (mode != (int)TextMode.Bottom && mode != (int)TextMode.Top)
                        mode = (int)TextMode.Normal;
                    switch (mode)
                    {
                        case (int)TextMode.Bottom:
                            item.Mode = TextMode.Bottom;
                            break;
                        case (int)TextMode.Top:
                            item.Mode = TextMode.Top;
                            break;
                        default:
                            item.Mode = TextMode.Normal;
                            break;
                    }
                    item.Size = int.Parse(attrArray[2]);
                    item.Color = int.Parse(attrArray[3]);
                    item.Timestamp = int.Parse(attrArray[4]);
                    item.Pool = 0;
                    // The user id is made up per comment from "[Tucao]" and a random 10000 to
                    // 99998.
                    item.UserID = "[Tucao]" + rnd.Next(10000, 99999);
                    item.ID = 0;
                    item.Message = (node as XmlElement).InnerText;
                    items.Add(item);
                }
            }
            return items;
        }

        private string FixXmlElement(string input)
        {
            // Entities that XML knows, such as "&lt;", are left alone; any other "&" is escaped.
            return Regex.Replace(input, "&(?!(?:amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)", "&amp;");
        }

        #endregion
    }
}
