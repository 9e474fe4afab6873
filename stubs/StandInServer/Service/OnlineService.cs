// Stand-in for the online comment service that the client library reaches at the EndPoint setting (the real
// service can't be had here). It answers each operation from the service/ folder of the data folder (service.json,
// comments/<episode id>.json, files/) and from what it is sent: confirmed matches, related sources, comments,
// sign-ins, play history, user channels, ad logs and episode tasks, kept in memory while it runs. It can't encrypt
// what the program decrypts with the key it hides, so the TV list's Hash is empty and a private channel's Body is
// its plain JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.DmEngine;

namespace StandInServer.Service
{
    internal class OnlineService : IRouteArea
    {
        private const string HistoryTimeFormat = "yyyy年MM月dd日 HH点mm分ss秒";
        private static readonly int[] ChannelHours = { 6, 12, 24, 48, 72, 120, 168, 240, 360, 720 };

        private readonly object m_lock = new object();
        private readonly Random m_random = new Random();

        // What the service is sent.
        private readonly Dictionary<string, MatchResult> m_confirmed = new Dictionary<string, MatchResult>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<DmItem>> m_comments = new Dictionary<string, List<DmItem>>();
        private readonly List<Tuple<int, int, DateTime>> m_history = new List<Tuple<int, int, DateTime>>();
        private readonly Dictionary<string, DateTime> m_channelExpiry = new Dictionary<string, DateTime>();
        private readonly List<Tuple<string, string>> m_adLog = new List<Tuple<string, string>>();
        private readonly HashSet<string> m_tasks = new HashSet<string>();
        private int m_nextId = 1;

        private string m_folder;
        private ServiceCatalog m_catalog;

        /// <summary>
        /// Reads the service/ folder of the server's data folder, and maps the service's routes (reached straight,
        /// at the server's EndPoint).
        /// </summary>
        public void Register(Server server)
        {
            m_folder = Path.Combine(server.DataFolder, "service");
            var catalogFile = Path.Combine(m_folder, "service.json");
            m_catalog = File.Exists(catalogFile)
                ? JsonConvert.DeserializeObject<ServiceCatalog>(File.ReadAllText(catalogFile))
                : new ServiceCatalog();

            Map(server, "POST", "/match", r => Response.Json(Match(r.BodyAs<VideoInformation>())));
            Map(server, "POST", "/match/confirm", r => Response.Json(PostMatch(r.BodyAs<MatchPost>())));
            Map(server, "GET", "/related", r => Response.Json(GetRelateds(int.Parse(r.QueryValue("episodeId")))));
            Map(server, "POST", "/related", r => Response.Json(PostRelated(r.BodyAs<RelatedPost>())));
            Map(server, "GET", "/search/episodes", r => Response.Json(SearchMatch(r.QueryValue("type"), r.QueryValue("anime"), r.QueryValue("episode"))));
            Map(server, "GET", "/search", r => Response.Json(SearchAll(r.QueryValue("anime"), r.QueryValue("episode"))));
            Map(server, "GET", "/comment", r => Response.Json(GetComments(r.QueryValue("episodeId")).Where(c => c.ID > long.Parse(r.QueryValue("from"))).ToList()));
            Map(server, "POST", "/comment", r => Response.Json(SendComment(r.BodyAs<CommentPost>())));
            Map(server, "GET", "/login", r => Html(LoginForm(r.QueryValue("type"))));
            Map(server, "POST", "/login", r => SignIn(ParseForm(r.Body)));
            Map(server, "GET", "/user", r => Response.Json(GetLoginResult(int.Parse(r.QueryValue("userId")), int.Parse(r.QueryValue("token")))));
            Map(server, "POST", "/playhistory", r => GetPlayHistory(r.BodyAs<PlayHistoryRequest>()));
            Map(server, "POST", "/playhistory/add", r => Response.Json(AddPlayHistory(r.BodyAs<AddPlayHistoryRequest>())));
            Map(server, "GET", "/update", r => Response.Json(CheckProductUpdate(server, Version.Parse(r.QueryValue("version")), r.QueryValue("channel"))));
            Map(server, "POST", "/update/providers", r => Response.Json(CheckProviderUpdate(server, r.BodyAs<List<Release>>())));
            Map(server, "GET", "/announcement", r => Response.Json(new AnnouncementResponse { UrlAnnouncements = m_catalog.Announcements }));
            Map(server, "GET", "/filter", r => Response.Json(m_catalog.Filter));
            Map(server, "GET", "/tv/channels", r => Response.Json(new TvChannelList { ChannelList = LiveChannels().ToArray(), Hash = "" }));
            Map(server, "GET", "/tv/channel", r => GetChannelInfo(r.QueryValue("channelId"), r.QueryValue("token")));
            Map(server, "POST", "/tv/channels", r => AddUserChannel(r.BodyAs<ChannelPost>()));
            Map(server, "DELETE", "/tv/channels", r => DeleteUserChannel(r.QueryValue("channelId"), int.Parse(r.QueryValue("userId")), int.Parse(r.QueryValue("token"))));
            Map(server, "POST", "/tv/adlog", r => AddAdLog(r.BodyAs<AdLogPost>()));
            Map(server, "GET", "/eptask", r => Response.Json(NewTask()));
            Map(server, "POST", "/eptask", r => Response.Json(m_tasks.Remove(r.BodyAs<EpTaskRequest>().TaskId ?? "")));
            Map(server, "GET", "/files/(?<name>[^/]+)", r =>
            {
                var file = Path.Combine(m_folder, "files", Path.GetFileName(r.Segment("name")));
                return File.Exists(file) ? Response.Bytes(File.ReadAllBytes(file), "application/octet-stream") : Response.Status(404, "no such file");
            });
        }

        /// <summary>
        /// One request at a time: the service's state is shared by the server's connections.
        /// </summary>
        private void Map(Server server, string method, string path, Func<Request, Response> handler)
        {
            server.Map(null, method, path, r =>
            {
                lock (m_lock)
                {
                    return handler(r);
                }
            });
        }

        #region Matches, searches and related sources
        private List<MatchResult> Match(VideoInformation video)
        {
            MatchResult confirmed;
            if ((IsHash(video.Hash) && m_confirmed.TryGetValue("hash:" + video.Hash, out confirmed)) || m_confirmed.TryGetValue("name:" + video.FileName, out confirmed))
            {
                return new List<MatchResult> { confirmed };
            }
            // A file of the catalog with the same hash, and the same size where both sizes are known.
            var byFile = Episodes().Where(e => e.Item2.Files.Any(f => IsHash(video.Hash) && f.Hash == video.Hash &&
                (f.FileSize == 0 || video.FileSize == 0 || f.FileSize == video.FileSize))).ToList();
            if (!byFile.Any())
            {
                byFile = Episodes().Where(e => e.Item2.Files.Any(f => string.Equals(f.FileName, video.FileName, StringComparison.OrdinalIgnoreCase))).ToList();
            }
            if (byFile.Any())
            {
                return byFile.Select(ToMatch).ToList();
            }
            // By name: the anime whose title the file name holds, and of its episodes those whose number stands in the
            // rest of the name, or else all of them.
            var name = video.FileName ?? "";
            var result = new List<MatchResult>();
            foreach (var anime in m_catalog.Animes.Where(a => name.IndexOf(a.Title, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                var numbers = Regex.Matches(name.Remove(name.IndexOf(anime.Title, StringComparison.OrdinalIgnoreCase), anime.Title.Length), @"\d+")
                    .Cast<System.Text.RegularExpressions.Match>().Select(m => int.Parse(m.Value)).ToList();
                var episodes = anime.Episodes.Where(e => numbers.Contains(e.EpisodeId % 10000)).ToList();
                result.AddRange((episodes.Any() ? episodes : anime.Episodes).Select(e => ToMatch(Tuple.Create(anime, e))));
            }
            return result;
        }

        /// <summary>
        /// Remembers the file's match, for its hash and its name.
        /// </summary>
        private bool PostMatch(MatchPost request)
        {
            if (request.Match == null || FindEpisode(request.Match.EpisodeId) == null)
            {
                return false;
            }
            if (IsHash(request.Video.Hash))
            {
                m_confirmed["hash:" + request.Video.Hash] = request.Match;
            }
            m_confirmed["name:" + request.Video.FileName] = request.Match;
            return true;
        }

        private List<RelatedItem> GetRelateds(int episodeId)
        {
            var episode = FindEpisode(episodeId.ToString());
            return episode == null ? new List<RelatedItem>() : episode.Item2.Relateds;
        }

        /// <summary>
        /// Adds or replaces the source of that URL, or with DownVote set takes it away.
        /// </summary>
        private bool PostRelated(RelatedPost request)
        {
            var episode = FindEpisode(request.EpisodeId);
            if (episode == null)
            {
                return false;
            }
            episode.Item2.Relateds.RemoveAll(r => r.Url == request.Url);
            if (!request.DownVote)
            {
                episode.Item2.Relateds.Add(new RelatedItem { Provider = request.Provider, Url = request.Url, Shift = request.Shift });
            }
            return true;
        }

        /// <summary>
        /// OVA searches the OVA anime (type 2), Anime the others.
        /// </summary>
        private List<MatchResult> SearchMatch(string type, string animeName, string episodeName)
        {
            bool ova = type == SearchType.OVA.ToString();
            return Episodes().Where(e => (e.Item1.Type == 2) == ova && Holds(e.Item1.Title, animeName) && Holds(e.Item2.Title, episodeName))
                .Select(ToMatch).ToList();
        }

        private SearchResponse SearchAll(string animeName, string episodeName)
        {
            const int most = 50;
            var animes = m_catalog.Animes.Where(a => Holds(a.Title, animeName)).Select(a => new Anime
            {
                Title = a.Title,
                Type = a.Type,
                Episodes = a.Episodes.Where(e => Holds(e.Title, episodeName)).Select(e => new Episode { Id = e.EpisodeId, Title = e.Title }).ToArray()
            }).Where(a => a.Episodes.Any()).ToList();
            return new SearchResponse { Animes = animes.Take(most).ToArray(), HasMore = animes.Count > most };
        }
        #endregion

        #region Comments
        /// <summary>
        /// The comments of an episode or a channel: those of comments/&lt;id&gt;.json and those sent since.
        /// </summary>
        private List<DmItem> GetComments(string id)
        {
            List<DmItem> comments;
            if (!m_comments.TryGetValue(id, out comments))
            {
                var file = Path.Combine(m_folder, "comments", Path.GetFileName(id) + ".json");
                comments = File.Exists(file) ? JsonConvert.DeserializeObject<List<DmItem>>(File.ReadAllText(file)) : new List<DmItem>();
                m_comments[id] = comments;
            }
            return comments;
        }

        /// <summary>
        /// Keeps the comment under its match's episode (or channel) with a new ID; a comment without a match, or
        /// sent with a user id whose token is wrong, is not taken.
        /// </summary>
        private DmItem SendComment(CommentPost request)
        {
            var match = request.Match;
            var item = request.Comment;
            int userId = request.UserId;
            if (match == null || string.IsNullOrEmpty(match.EpisodeId) || (userId != 0 && FindUser(userId, request.Token) == null))
            {
                return null;
            }
            var comments = GetComments(match.EpisodeId);
            item.ID = comments.Select(c => c.ID).DefaultIfEmpty(0).Max() + 1;
            item.Timestamp = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            if (userId != 0)
            {
                item.UserID = userId.ToString();
            }
            comments.Add(item);
            return item;
        }
        #endregion

        #region Users and play history
        private static string LoginForm(string type)
        {
            return "<html><body><form method='post' action='login'><input type='hidden' name='type' value='" + WebUtilityEncode(type) +
                "'/>Screen name: <input type='text' name='name'/> <input type='submit' value='Sign in'/></form></body></html>";
        }

        /// <summary>
        /// Signs the user of that screen name in (a new user for a new name) with a new token, and shows the page
        /// the program reads the user id and the token from.
        /// </summary>
        private Response SignIn(Dictionary<string, string> form)
        {
            string name;
            if (!form.TryGetValue("name", out name) || string.IsNullOrWhiteSpace(name))
            {
                return Html(LoginForm(form.ContainsKey("type") ? form["type"] : ""));
            }
            var user = m_catalog.Users.FirstOrDefault(u => u.ScreenName == name);
            if (user == null)
            {
                user = new LoginResponse { UserId = m_catalog.Users.Select(u => u.UserId).DefaultIfEmpty(0).Max() + 1, ScreenName = name, ExternalId = "", AccessToken = "", ProfileImage = "" };
                m_catalog.Users.Add(user);
            }
            user.Token = m_random.Next(1, int.MaxValue);
            user.UserType = form.ContainsKey("type") ? form["type"] : "";
            return Html(string.Format("<html><body>Signed in as {0}.<input type='hidden' name='acplay_userId' value='{1}'/><input type='hidden' name='acplay_token' value='{2}'/></body></html>",
                WebUtilityEncode(name), user.UserId, user.Token));
        }

        private LoginResponse GetLoginResult(int userId, int token)
        {
            var user = FindUser(userId, token);
            return user ?? new LoginResponse { NeedLogin = true };
        }

        private Response GetPlayHistory(PlayHistoryRequest request)
        {
            if (FindUser(request.UserId, request.Token) == null)
            {
                return Response.Status(403, "not signed in");
            }
            var played = m_history.Where(h => h.Item1 == request.UserId && h.Item3 >= request.FromDate && h.Item3 <= request.ToDate)
                .Select(h => new { Play = h, Episode = FindEpisode(h.Item2.ToString()) });
            var animes = played.GroupBy(p => p.Episode.Item1).Select(g => new PlayHistoryAnimeItem
            {
                AnimeId = g.Key.AnimeId,
                AnimeTitle = g.Key.Title,
                ImageUrl = g.Key.ImageUrl ?? "",
                Episodes = g.GroupBy(p => p.Episode.Item2).Select(e => new PlayHistoryEpisodeItem
                {
                    EpisodeId = e.Key.EpisodeId,
                    EpisodeTitle = e.Key.Title,
                    Time = e.Max(p => p.Play.Item3).ToString(HistoryTimeFormat, CultureInfo.InvariantCulture)
                }).ToArray()
            });
            return Response.Json(new PlayHistoryResponse { PlayHistories = animes.ToArray() });
        }

        private bool AddPlayHistory(AddPlayHistoryRequest request)
        {
            if (FindUser(request.UserId, request.Token) == null || FindEpisode(request.EpisodeId.ToString()) == null)
            {
                return false;
            }
            m_history.Add(Tuple.Create(request.UserId, request.EpisodeId, DateTime.Now));
            return true;
        }
        #endregion

        #region Updates
        private CheckUpdateResult CheckProductUpdate(Server server, Version current, string channel)
        {
            Release release;
            if (!m_catalog.Releases.TryGetValue(channel, out release))
            {
                return new CheckUpdateResult { HasNewVersion = false, NewVersion = current.ToString(), DownloadUrl = m_catalog.DownloadUrl, MainPage = m_catalog.MainPage };
            }
            return new CheckUpdateResult
            {
                HasNewVersion = Version.Parse(release.Version) > current,
                NewVersion = release.Version,
                UpdatePackage = FileUrl(server, release.FileName),
                DownloadUrl = m_catalog.DownloadUrl,
                MainPage = m_catalog.MainPage
            };
        }

        /// <summary>
        /// The plug-in files whose version is above the installed one of the same file name.
        /// </summary>
        private List<ProviderUpdateInfo> CheckProviderUpdate(Server server, List<Release> installed)
        {
            return m_catalog.Plugins
                .Where(p => installed.Any(i => string.Equals(i.FileName, p.FileName, StringComparison.OrdinalIgnoreCase) && int.Parse(i.Version) < int.Parse(p.Version)))
                .Select(p => new ProviderUpdateInfo { FileName = p.FileName, Url = FileUrl(server, p.FileName) }).ToList();
        }
        #endregion

        #region TV
        private IEnumerable<TvChannelItem> LiveChannels()
        {
            return m_catalog.Channels.Where(c => !m_channelExpiry.ContainsKey(c.ChannelId) || m_channelExpiry[c.ChannelId] > DateTime.Now);
        }

        private Response GetChannelInfo(string channelId, string token)
        {
            var channel = m_catalog.PrivateChannels.FirstOrDefault(c => c.ChannelId == channelId && c.Token == token);
            if (channel == null)
            {
                return Response.Json(new PrivateChannelResponse { Body = "" });
            }
            var info = JsonConvert.DeserializeObject<PrivateChannelInfo>(JsonConvert.SerializeObject(channel));
            info.CurrentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return Response.Json(new PrivateChannelResponse { Body = JsonConvert.SerializeObject(info) });
        }

        private Response AddUserChannel(ChannelPost request)
        {
            string name = request.Name, address = request.Url;
            int hours = request.Hours;
            Uri uri;
            if (FindUser(request.UserId, request.Token) == null)
            {
                return Response.Status(403, "not signed in");
            }
            if (string.IsNullOrWhiteSpace(name) || name.Length > 50 || !ChannelHours.Contains(hours) || !Uri.TryCreate(address, UriKind.Absolute, out uri))
            {
                return Response.Status(400, "a channel needs a name of at most 50 characters, an absolute address and one of the offered lengths");
            }
            var channel = new TvChannelItem { ChannelId = "u" + m_nextId++, ChannelName = name, Address = address, UserId = request.UserId };
            m_catalog.Channels.Add(channel);
            m_channelExpiry[channel.ChannelId] = DateTime.Now.AddHours(hours);
            return Response.Json(true);
        }

        private Response DeleteUserChannel(string channelId, int userId, int token)
        {
            if (FindUser(userId, token) == null)
            {
                return Response.Status(403, "not signed in");
            }
            return m_catalog.Channels.RemoveAll(c => c.ChannelId == channelId && c.UserId == userId) > 0 ? Response.Json(true) : Response.Status(404, "no such channel of this user");
        }

        private Response AddAdLog(AdLogPost request)
        {
            foreach (var text in request.AdTexts ?? new string[0])
            {
                m_adLog.Add(Tuple.Create(request.ChannelId, text));
            }
            return Response.Json(true);
        }
        #endregion

        private EpTaskRequest NewTask()
        {
            var task = new EpTaskRequest { TaskId = "task" + m_nextId++ };
            m_tasks.Add(task.TaskId);
            return task;
        }

        private IEnumerable<Tuple<CatalogAnime, CatalogEpisode>> Episodes()
        {
            return m_catalog.Animes.SelectMany(a => a.Episodes.Select(e => Tuple.Create(a, e)));
        }

        private Tuple<CatalogAnime, CatalogEpisode> FindEpisode(string episodeId)
        {
            return Episodes().FirstOrDefault(e => e.Item2.EpisodeId.ToString() == episodeId);
        }

        private static MatchResult ToMatch(Tuple<CatalogAnime, CatalogEpisode> episode)
        {
            return new MatchResult { EpisodeId = episode.Item2.EpisodeId.ToString(), AnimeTitle = episode.Item1.Title, EpisodeTitle = episode.Item2.Title, Type = episode.Item1.Type, Token = "" };
        }

        private LoginResponse FindUser(int userId, int token)
        {
            return m_catalog.Users.FirstOrDefault(u => u.UserId == userId && u.Token == token && userId != 0);
        }

        private static bool Holds(string text, string part)
        {
            return string.IsNullOrEmpty(part) || (text ?? "").IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static string FileUrl(Server server, string fileName)
        {
            return server.EndPoint + "files/" + Uri.EscapeDataString(fileName ?? "");
        }

        private static string WebUtilityEncode(string text)
        {
            return WebUtility.HtmlEncode(text ?? "");
        }

        /// <summary>
        /// A file's hash, not the 32 zeros sent when only the file's name is known.
        /// </summary>
        private static bool IsHash(string hash)
        {
            return !string.IsNullOrEmpty(hash) && hash.Trim('0') != "";
        }

        private static Dictionary<string, string> ParseForm(string text)
        {
            return text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2))
                .GroupBy(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')))
                .ToDictionary(g => g.Key, g => g.Last().Length > 1 ? Uri.UnescapeDataString(g.Last()[1].Replace('+', ' ')) : "");
        }

        private static Response Html(string html)
        {
            return Response.Text(html, "text/html; charset=utf-8");
        }
    }
}
