// Part of the stand-in server (see Server.cs): the video sites that the comment-provider plug-ins
// call, reached as a proxy. They answer from the data folder:
//   sites/videos.json                          [{ "Site": "bilibili", "tucao" or "acfun", "Id": "11", "Title", "Description",
//                                                 "Image", "NeedLogin": true/false, "Parts": ["name of part 1", ...] }]
//   sites/comments/<site>/<id>-<part>.xml      the comment file of a part (parts count from 1)
//   sites/comments/acfun/<id>-<part>.json      an AcFun part's comment list
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace StandInServer
{
    public sealed class SiteVideo
    {
        public string Site { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public bool NeedLogin { get; set; }
        public List<string> Parts { get; set; }
    }

    public sealed class Sites : IRouteArea
    {
        private const string BILIBILI = "bilibili";
        private const string TUCAO = "tucao";
        private const string ACFUN = "acfun";
        private const int ACFUN_PAGE_SIZE = 10;

        // A Bilibili comment id (and an AcFun danmakuId) names the video and the part: id * 1000 + part.
        private const int PARTS_PER_VIDEO = 1000;

        private Server m_server;

        public void Register(Server server)
        {
            m_server = server;
            server.Map("proxy-service.example", "GET", "/search/(?<keyword>[^/]+)", BilibiliSearch);
            server.Map("proxy-service.example", "GET", "/av/(?<id>[0-9]+)/(?<part>[0-9]+)", BilibiliPart);
            server.Map("comment.bilibili.cn", "GET", "/(?<cid>[0-9]+)\\.xml", BilibiliComments);
            server.Map("www.tucao.cc", "GET", "/api_v2/search\\.php", TucaoSearch);
            server.Map("www.tucao.cc", "GET", "/api_v2/view\\.php", TucaoView);
            server.Map("www.tucao.cc", "GET", "/index\\.php", TucaoComments);
            server.Map("www.acfun.tv", "GET", "/bangumi/list", AcfunList);
            server.Map("www.acfun.tv", "GET", "/danmaku/list", AcfunComments);
        }

        private Response BilibiliSearch(Request request)
        {
            var result = Search(BILIBILI, request.Segment("keyword")).Select(video => new
            {
                type = "video",
                aid = video.Id,
                title = video.Title,
                arcurl = "http://www.bilibili.com/video/av" + video.Id + "/",
                pic = video.Image,
                description = video.Description,
                video_review = CommentCount(video).ToString()
            });
            return Response.Json(new { result });
        }

        /// <summary>
        /// list=1 asks for the parts, list=0 for the part's comment id. A video that needs a login
        /// refuses a request without a key.
        /// </summary>
        private Response BilibiliPart(Request request)
        {
            var video = Find(BILIBILI, request.Segment("id"));
            var part = int.Parse(request.Segment("part"));
            if (video == null || part < 1 || part > video.Parts.Count)
            {
                return Response.Status(404, "no such video");
            }
            if (video.NeedLogin && string.IsNullOrEmpty(request.QueryValue("key")))
            {
                return Response.Text("no perm error");
            }
            // Here the comment id is worked out from the video id and the part, and
            // BilibiliComments splits it back (video 11, part 2 gives 11002). Bilibili itself
            // hands out cids of its own that are not derived from the video id.
            var cid = (long.Parse(video.Id) * PARTS_PER_VIDEO + part).ToString();
            if (request.QueryValue("list") == "1")
            {
                return Response.Json(new
                {
                    cid,
                    pages = video.Parts.Count,
                    parts = video.Parts.Select((name, i) => new { name, i }).ToDictionary(p => (p.i + 1).ToString(), p => p.name)
                });
            }
            return Response.Json(new { cid });
        }

        private Response BilibiliComments(Request request)
        {
            var cid = long.Parse(request.Segment("cid"));
            return CommentFile(BILIBILI, (cid / PARTS_PER_VIDEO).ToString(), (int)(cid % PARTS_PER_VIDEO));
        }

        private Response TucaoSearch(Request request)
        {
            var found = Search(TUCAO, request.QueryValue("q") ?? "");
            return Response.Xml(new XElement("info",
                new XElement("total_count", found.Count),
                new XElement("result", found.Select(video => new XElement("data",
                    new XElement("hid", video.Id),
                    new XElement("mukio", CommentCount(video)),
                    new XElement("title", video.Title),
                    new XElement("description", video.Description),
                    new XElement("thumb", video.Image),
                    new XElement("part", video.Parts.Count))))).ToString());
        }

        private Response TucaoView(Request request)
        {
            var video = Find(TUCAO, request.QueryValue("hid"));
            if (video == null)
            {
                return Response.Status(404, "no such video");
            }
            return Response.Xml(new XElement("info", new XElement("result", new XElement("video",
                video.Parts.Select(name => new XElement("data", new XElement("title", name)))))).ToString());
        }

        /// <summary>
        /// The player's id is "&lt;first two digits&gt;-&lt;id&gt;-1-&lt;part from 0&gt;".
        /// </summary>
        private Response TucaoComments(Request request)
        {
            var player = Regex.Match(request.QueryValue("playerID") ?? "", "^[0-9]+-(?<id>[0-9]+)-1-(?<part>[0-9]+)$");
            if (request.QueryValue("m") != "mukio" || !player.Success)
            {
                return Response.Status(404, "no such page");
            }
            return CommentFile(TUCAO, player.Groups["id"].Value, int.Parse(player.Groups["part"].Value) + 1);
        }

        /// <summary>
        /// A bangumi's episodes, a page of them at a time.
        /// </summary>
        private Response AcfunList(Request request)
        {
            var video = Find(ACFUN, request.QueryValue("bangumiId"));
            if (video == null)
            {
                return Response.Status(404, "no such bangumi");
            }
            var pageNo = int.Parse(request.QueryValue("pageNo"));
            return Response.Json(new
            {
                success = true,
                data = new
                {
                    totalPage = (video.Parts.Count + ACFUN_PAGE_SIZE - 1) / ACFUN_PAGE_SIZE,
                    list = video.Parts.Select((title, i) => new { title, danmakuId = (long.Parse(video.Id) * PARTS_PER_VIDEO + i + 1).ToString() })
                        .Skip((pageNo - 1) * ACFUN_PAGE_SIZE).Take(ACFUN_PAGE_SIZE)
                }
            });
        }

        /// <summary>
        /// A video that needs a login refuses a request without a user name.
        /// </summary>
        private Response AcfunComments(Request request)
        {
            var danmakuId = long.Parse(request.QueryValue("danmakuId"));
            var video = Find(ACFUN, (danmakuId / PARTS_PER_VIDEO).ToString());
            if (video == null)
            {
                return Response.Status(404, "no such video");
            }
            if (video.NeedLogin && string.IsNullOrEmpty(request.QueryValue("username")))
            {
                return Response.Status(401, "login needed");
            }
            var path = CommentPath(ACFUN, video.Id, (int)(danmakuId % PARTS_PER_VIDEO));
            return File.Exists(path) ? Response.Text(File.ReadAllText(path), "application/json; charset=utf-8") : Response.Status(404, "no such part");
        }

        private List<SiteVideo> Videos(string site)
        {
            var path = Path.Combine(m_server.DataFolder, "sites", "videos.json");
            var videos = File.Exists(path) ? JsonConvert.DeserializeObject<List<SiteVideo>>(File.ReadAllText(path)) : new List<SiteVideo>();
            return videos.Where(video => video.Site == site).ToList();
        }

        private SiteVideo Find(string site, string id)
        {
            return Videos(site).FirstOrDefault(video => video.Id == id);
        }

        private List<SiteVideo> Search(string site, string keyword)
        {
            return Videos(site).Where(video => video.Title.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        private string CommentPath(string site, string id, int part)
        {
            return Path.Combine(m_server.DataFolder, "sites", "comments", site, id + "-" + part + (site == ACFUN ? ".json" : ".xml"));
        }

        private int CommentCount(SiteVideo video)
        {
            return Enumerable.Range(1, video.Parts.Count).Select(part => CommentPath(video.Site, video.Id, part))
                .Where(File.Exists).Sum(path => Regex.Matches(File.ReadAllText(path), "<d\\s").Count);
        }

        private Response CommentFile(string site, string id, int part)
        {
            var path = CommentPath(site, id, part);
            if (!File.Exists(path))
            {
                return Response.Status(404, "no such part");
            }
            return Response.Xml(File.ReadAllText(path));
        }
    }
}
