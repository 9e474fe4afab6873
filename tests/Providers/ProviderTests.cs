/*
 * Each test writes one site's comment file into a temporary folder and lets CommentProviderFactory
 * pick a provider from that local path. It then parses the same text with that provider and checks
 * modes, times, ids, messages and the site hash. All three tests use the same file name,
 * comments.xml, so the pick can only depend on the content written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary;
using Torlatro.Acplay.ClientLibrary.Provider;
using Xunit;
using Zensatec.Provider;

namespace Torlatro.Tests.Providers
{
    /// <summary>The plug-ins as the program reaches them: loaded by CommentProviderFactory from their assemblies.</summary>
    public class ProviderTests
    {
        /// <summary>
        /// Fails the test at once if the factory picked another provider, so a wrong pick is
        /// reported before any parsing starts.
        /// </summary>
        private static ICommentProvider ForLocalFile(TempFolder temp, string content, string expected)
        {
            var path = Path.Combine(temp.Path, "comments.xml");
            File.WriteAllText(path, content);
            var provider = CommentProviderFactory.GetProviderFromUrl(path);
            Assert.Equal(expected, provider.DisplayName);
            return provider;
        }

        [Fact]
        public async Task BilibiliFileIsRecognisedAndParsedWithItsTrailingNewlineLargeIdsAndControlCharacters()
        {
            using (var temp = new TempFolder())
            {
                var content = "<?xml version=\"1.0\"?>\n<i><chatserver>chat.bilibili.com</chatserver>"
                    + "<d p=\"12.5,1,25,16777215,1420000000,0,abcd1234,3000000000\">hel\u0001lo</d>"
                    + "<d p=\"3,4,18,255,1420000001,0,ef,7\">bottom</d><d p=\"4.25,5,25,65280,1420000002,2,ef,8\">top</d></i>\r\n";
                var provider = ForLocalFile(temp, content, "Bilibili.com");
                var items = await provider.ParseInputString(content);
                // Mode codes map in document order: 1 to Normal, 4 to Bottom, 5 to Top.
                Assert.Equal("Normal Bottom Top", string.Join(" ", items.Select(i => i.Mode)));
                Assert.Equal(3000000000L, items[0].ID);
                Assert.Equal("hello", items[0].Message);
                Assert.Equal(12.5f, items[0].Time);
                // The video number and the index page number form the hash: av11 and index_2 give
                // b-11-2.
                Assert.Equal("b-11-2", provider.GetHash("http://www.bilibili.com/video/av11/index_2.html"));
            }
        }

        [Fact]
        public void TucaoFileIsRecognisedAndParsedKeepingEntitiesWhateverTheCulture()
        {
            using (var temp = new TempFolder())
            {
                var content = "<i><d p='12.5,1,25,16777215,1420000000'>a &lt;3 &amp; b & c</d><d p='3,4,25,255,1'>bottom</d><d p='4,5,25,255,1'>top</d><d p='5,7,25,255,1'>other</d></i>";
                var provider = ForLocalFile(temp, content, "Tucao.cc");
                var culture = Thread.CurrentThread.CurrentCulture;
                // German culture uses a comma as its decimal separator, so a culture-bound parse
                // would misread 12.5.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var items = provider.ParseInputString(content).Result;
                Thread.CurrentThread.CurrentCulture = culture;
                Assert.Equal(12.5f, items[0].Time);
                // The unknown mode 7 falls back to Normal.
                Assert.Equal("Normal Bottom Top Normal", string.Join(" ", items.Select(i => i.Mode)));
                // Escaped entities are decoded, and the bare ampersand is kept as text instead of
                // failing the parse.
                Assert.Equal("a <3 & b & c", items[0].Message);
                Assert.Equal("c-4012345-2", provider.GetHash("http://www.tucao.cc/play/h4012345/#3"));
            }
        }

        [Fact]
        public async Task NicoFileIsRecognisedAndParsedEvenEmptyAndItsSearchFailsInsideTheTask()
        {
            using (var temp = new TempFolder())
            {
                var content = "<packet><chat vpos=\"12345\" user_id=\"u1\">hi</chat><chat vpos=\"10\" user_id=\"u2\">  </chat></packet>";
                var provider = ForLocalFile(temp, content, "NicoNico");
                // The second chat holds only spaces and is dropped, so a single item remains.
                var item = Assert.Single(await provider.ParseInputString(content));
                // vpos counts hundredths of a second: 12345 gives 123.45.
                Assert.Equal(123.45f, item.Time);
                Assert.Equal("[Nico]u1", item.UserID);
                Assert.Empty(await provider.ParseInputString("<packet></packet>"));
                // Search has to return a faulted task rather than throw, so the failure reaches
                // callers when they await it.
                Assert.True(provider.Search(new SearchConditions { Keyword = "x" }).IsFaulted);
            }
        }
    }
}
