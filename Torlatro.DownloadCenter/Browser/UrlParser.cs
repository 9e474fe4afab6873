/*
 * Classifies a navigation address as a magnet link, a torrent file or, optionally, a topic
 * download page, and writes the download target into the UrlAndResult it is given. TryParse
 * returns true when a download was recognised; the rules are tried in order and the first match
 * wins.
 */
using System.Text.RegularExpressions;

namespace Torlatro.DownloadCenter.Browser
{
    internal class UrlParser
    {
        public bool TryParse(UrlAndResult urlAndResult, bool parseVip)
        {
            string url = urlAndResult.Url;
            if (url.StartsWith("ddplay:magnet:"))  //磁力
            {
                urlAndResult.IsMagnet = true;
                // Drops the leading ddplay: (7 characters), leaving the magnet link itself.
                urlAndResult.Result = url.Substring(7);
                return true;
            }
            if (url.StartsWith("magnet:"))
            {
                urlAndResult.IsMagnet = true;
                // Only the first btih or sha1 hash is kept, so trackers and names are dropped.
                var reg = new Regex(@"urn:(?:btih|sha1):\w+", RegexOptions.IgnoreCase);
                var match = reg.Match(url);
                urlAndResult.Result = "magnet:?xt=" + match.Value;
                return true;
            }
            // The pattern is not anchored at the end, so a query after .torrent still matches.
            if (Regex.IsMatch(url, @"^https?://.+?\.torrent", RegexOptions.IgnoreCase))
            {
                urlAndResult.IsTorrent = true;//种子文件
                urlAndResult.Result = url.Trim();
                return true;
            }
            if (parseVip)
            {
                var match = Regex.Match(url, @"(?<=share\.dmhy\.org/topics/down/date/\w+/hash_id/)\w+");
                if (match.Success)
                {
                    urlAndResult.IsMagnet = true;
                    urlAndResult.Result = "magnet:?xt=urn:btih:" + match.Value.ToUpper();
                    return true;
                }
            }
            urlAndResult.Result = null;
            return false;
        }
    }

    internal class UrlAndResult
    {
        public UrlAndResult(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
        public string Result { get; set; }
        public bool IsTorrent { get; set; }
        public bool IsMagnet { get; set; }
    }
}
