/*
 * Each test builds its own data folder with sites/videos.json and
 * sites/comments/<site>/<id>-<part> files, where the part number is one-based. videos.json lists
 * each video's site, id, title, parts and login need. A local Server serves that folder, and the
 * shared ClientConfiguration proxy is pointed at the server's port. The tests go from search to
 * parts to comments through the loaded providers. They also check that login-gated videos throw
 * NeedLoginException until credentials are set.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using StandInServer;
using Torlatro.Acplay.ClientLibrary;
using Torlatro.Acplay.ClientLibrary.Provider;
using Xunit;
using Zensatec.Provider;

namespace Torlatro.Tests.Providers
{
    /// <summary>
    /// The sites' side: each plug-in searches, lists a result's parts and downloads a part's comments
    /// through the stand-in server, reached as the program reaches it, through the proxy setting.
    /// </summary>
    [Collection(nameof(ClientConfiguration))]
    public sealed class SiteTests : IDisposable
    {
        private readonly TempFolder m_data = new TempFolder();
        /// <summary>
        /// Started in the constructor and disposed after each test, before the folder it serves is
        /// deleted.
        /// </summary>
        private readonly Server m_server;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh folder, server
        /// and configuration. The collection attribute keeps tests that change the static
        /// ClientConfiguration.Current from running at the same time.
        /// </summary>
        public SiteTests()
        {
            var comments = Path.Combine(m_data.Path, "sites", "comments");
            Directory.CreateDirectory(Path.Combine(comments, "bilibili"));
            Directory.CreateDirectory(Path.Combine(comments, "tucao"));
            Directory.CreateDirectory(Path.Combine(comments, "acfun"));
            // Twelve episode names for acfun video 42; the AcFun test expects all of them back, in
            // this order.
            var episodes = string.Join(", ", Enumerable.Range(1, 12).Select(i => "\"Episode " + i + "\""));
            File.WriteAllText(Path.Combine(m_data.Path, "sites", "videos.json"), @"[
  { ""Site"": ""bilibili"", ""Id"": ""11"", ""Title"": ""Spring Days"", ""Parts"": [ ""Part A"", ""Part B"" ] },
  { ""Site"": ""bilibili"", ""Id"": ""12"", ""Title"": ""Winter Days"", ""NeedLogin"": true, ""Parts"": [ ""Only"" ] },
  { ""Site"": ""bilibili"", ""Id"": ""13"", ""Title"": ""Autumn"", ""Parts"": [ ""Only"" ] },
  { ""Site"": ""tucao"", ""Id"": ""4012345"", ""Title"": ""Spring Days"", ""Parts"": [ ""P1"", ""P2"" ] },
  { ""Site"": ""acfun"", ""Id"": ""42"", ""Title"": ""Summer"", ""Parts"": [ " + episodes + @" ] },
  { ""Site"": ""acfun"", ""Id"": ""43"", ""Title"": ""Night"", ""NeedLogin"": true, ""Parts"": [ ""Only"" ] }
]");
            // Named by video id and part number: 11-2 is Part B of video 11, which the Bilibili
            // test downloads.
            File.WriteAllText(Path.Combine(comments, "bilibili", "11-2.xml"),
                "<i><chatserver>c</chatserver><d p=\"1.5,1,25,255,1,0,u,1\">one</d><d p=\"2,5,25,255,1,0,u,2\">two</d></i>\n");
            File.WriteAllText(Path.Combine(comments, "bilibili", "12-1.xml"),
                "<i><chatserver>c</chatserver><d p=\"3,1,25,255,1,0,u,3\">three</d></i>");
            File.WriteAllText(Path.Combine(comments, "tucao", "4012345-2.xml"), "<i><d p='7,4,25,255,1'>seven</d></i>");
            File.WriteAllText(Path.Combine(comments, "acfun", "42-12.json"), "[{\"c\":\"1.5,255,5,u1\",\"m\":\"top\"},{\"c\":\"2,255,1,u2\",\"m\":\"two\"}]");
            File.WriteAllText(Path.Combine(comments, "acfun", "43-1.json"), "[{\"c\":\"3,255,1,u3\",\"m\":\"three\"}]");
            m_server = new Server(m_data.Path);
            m_server.Start();
            ClientConfiguration.Current.Proxy = new WebProxy("127.0.0.1", m_server.Port);
            // With no token or user name, the login-gated videos 12 and 43 are refused at the
            // start of every test.
            ClientConfiguration.Current.BilibiliAccessToken = null;
            ClientConfiguration.Current.AcfunUsername = null;
        }

        public void Dispose()
        {
            // Also clears the password the AcFun test sets, which the constructor leaves alone, so
            // the next test in the collection starts without credentials.
            ClientConfiguration.Current.Proxy = null;
            ClientConfiguration.Current.BilibiliAccessToken = null;
            ClientConfiguration.Current.AcfunUsername = null;
            ClientConfiguration.Current.AcfunPassword = null;
            m_server.Dispose();
            m_data.Dispose();
        }

        private static ICommentProvider Named(string displayName)
        {
            // Single fails if no loaded provider, or more than one, carries this display name.
            return CommentProviderFactory.GetAllProviders().Single(p => p.DisplayName == displayName);
        }

        [Fact]
        public async Task BilibiliSearchPartsAndComments()
        {
            var provider = Named("Bilibili.com");
            // The lowercase keyword still finds Spring Days. The Tucao video with the same title
            // belongs to another provider, so only one result comes back.
            var found = Assert.Single(await provider.Search(new SearchConditions { Keyword = "spring" }));
            Assert.Equal("Spring Days", found.Title);
            Assert.Equal(2, found.CommentCount);
            var parts = await provider.GetSubResults(found);
            Assert.Equal(new[] { "Part A", "Part B" }, parts.Select(p => p.Title));
            // For a part's URL, the factory must return the very instance that listed the part.
            Assert.Same(provider, CommentProviderFactory.GetProviderFromUrl(parts[1].Url));
            var comments = await provider.GetComments(parts[1].Url);
            Assert.Equal(new[] { "one", "two" }, comments.Select(c => c.Message));
        }

        [Fact]
        public async Task TucaoSearchPartsAndComments()
        {
            var provider = Named("Tucao.cc");
            var found = Assert.Single(await provider.Search(new SearchConditions { Keyword = "Days" }));
            Assert.True(found.IsCollection);
            var parts = await provider.GetSubResults(found);
            Assert.Equal(new[] { "(P1) Spring Days", "(P2) Spring Days" }, parts.Select(p => p.Title));
            var comment = Assert.Single(await provider.GetComments(parts[1].Url));
            Assert.Equal("seven", comment.Message);
            // The tucao.tv domain is accepted too, and the #2 fragment reaches the same part file
            // as parts[1].
            Assert.Equal("seven", Assert.Single(await provider.GetComments("http://www.tucao.tv/play/h4012345/#2")).Message);
        }

        [Fact]
        public async Task RefusedVideoAsksForLoginUntilTheTokenIsSet()
        {
            var provider = Named("Bilibili.com");
            var url = "http://www.bilibili.com/video/av12/";
            // Video 12 is marked NeedLogin and no token is set, so the comment download fails and
            // names bilibili as the source. The part listing below is refused the same way.
            var refused = await Assert.ThrowsAsync<NeedLoginException>(() => provider.GetComments(url));
            Assert.Equal("bilibili", refused.SourceProvider);
            await Assert.ThrowsAsync<NeedLoginException>(() => provider.GetSubResults(new SearchResult { Url = url }));
            ClientConfiguration.Current.BilibiliAccessToken = "0123456789abcdef0123456789abcdef";
            // Once a token is set, the same URL yields the single comment stored in 12-1.xml.
            Assert.Equal("three", Assert.Single(await provider.GetComments(url)).Message);
        }

        [Fact]
        public async Task AcfunBangumiEpisodesAcrossPagesAndCommentsOnceSignedIn()
        {
            var provider = CommentProviderFactory.GetProviderFromUrl("http://www.acfun.tv/bangumi/42");
            var episodes = await provider.GetSubResults(new SearchResult { Url = "http://www.acfun.tv/bangumi/42" });
            Assert.Equal(Enumerable.Range(1, 12).Select(i => "Episode " + i), episodes.Select(e => e.Title));
            Assert.Same(provider, CommentProviderFactory.GetProviderFromUrl(episodes[11].Url));
            // episodes[11] is Episode 12, so its comments come from 42-12.json.
            var comments = await provider.GetComments(episodes[11].Url);
            Assert.Equal("top two", string.Join(" ", comments.Select(c => c.Message)));
            // The third value of the c field is the mode, and 5 maps to Top.
            Assert.Equal(Torlatro.DmEngine.TextMode.Top, comments[0].Mode);
            // Listing the parts of login-gated video 43 still works; only its comment download is
            // refused.
            var locked = (await provider.GetSubResults(new SearchResult { Url = "http://www.acfun.tv/bangumi/43" }))[0].Url;
            Assert.Equal("acfun", (await Assert.ThrowsAsync<NeedLoginException>(() => provider.GetComments(locked))).SourceProvider);
            ClientConfiguration.Current.AcfunUsername = "user";
            ClientConfiguration.Current.AcfunPassword = "secret";
            // Setting both the user name and the password is enough to fetch 43-1.json.
            Assert.Equal("three", Assert.Single(await provider.GetComments(locked)).Message);
        }
    }
}
