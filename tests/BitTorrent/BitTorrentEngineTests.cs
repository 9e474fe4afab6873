/*
 * Tests the BitTorrent engine on torrent files built byte by byte in fresh temp folders. Bytes
 * joins text and raw bytes, Info builds the info dictionary, WriteTorrent wraps it in an outer
 * dictionary, and Create asks the one shared engine for a downloader with an "Ignore" option. The
 * tests check length, title, identity, state changes and validity, and one test first lays the
 * files on disk so the engine finds them complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Zensatec.BitTorrent;
using Zensatec.Download;
using Xunit;

namespace Torlatro.Tests.BitTorrent
{
    public class BitTorrentEngineTests
    {
        // One engine for all tests, as the download centre keeps one: each engine writes its fast-resume data
        // into its working folder when the process exits, so that folder is left in place.
        static readonly Lazy<BitTorrentEngine> SharedEngine = new Lazy<BitTorrentEngine>(() =>
        {
            // Lazy's default mode is thread-safe, so reads of Engine that happen at the same time
            // still share one initialized engine.
            var engine = new BitTorrentEngine();
            engine.Initialize(Path.Combine(Path.GetTempPath(), "torlatro-tests", "bittorrent-engine"), new Dictionary<string, string>());
            return engine;
        });

        static BitTorrentEngine Engine => SharedEngine.Value;

        /// <summary>
        /// A byte array part is taken as it is, and any other part is cast to string and
        /// ASCII-encoded, so a part of another type throws InvalidCastException; for example,
        /// Bytes("6:pieces20:", new byte[20]) gives 11 + 20 = 31 bytes.
        /// </summary>
        static byte[] Bytes(params object[] parts) =>
            parts.SelectMany(p => p as byte[] ?? Encoding.ASCII.GetBytes((string)p)).ToArray();

        /// <summary>The bencoded info dictionary of a torrent "name" holding a.txt (5 bytes) and sub/b.mkv (7 bytes).</summary>
        static byte[] Info(string name, byte[] pieceHash) =>
            Bytes("d5:filesl", "d6:lengthi5e4:pathl5:a.txtee", "d6:lengthi7e4:pathl3:sub5:b.mkveee",
                "4:name", name.Length + ":" + name, "12:piece lengthi16384e", "6:pieces20:", pieceHash, "e");

        static string WriteTorrent(string folder, byte[] info)
        {
            var path = Path.Combine(folder, "test.torrent");
            // The outer keys "comment" and then "info" keep bencode's sorted order, and the info
            // bytes go in unchanged, so hashing those same bytes gives the identity the engine
            // should report; the file is always named test.torrent, so each test uses its own
            // folder.
            File.WriteAllBytes(path, Bytes("d7:comment4:test4:info", info, "e"));
            return path;
        }

        static IDownloader Create(string torrent, string savePath, string ignore = "") =>
            Engine.CreateDownloader(torrent, savePath, new Dictionary<string, string> { { "Ignore", ignore } });

        [Fact]
        public void IgnoredFilesAreLeftOutOfTotalLength()
        {
            using (var folder = new TempFolder())
            {
                var torrent = WriteTorrent(folder.Path, Info("ignore", new byte[20]));

                // With nothing ignored, both files count: 5 + 7 = 12 bytes.
                Assert.Equal(12, Create(torrent, folder.Path).TotalLength);
                // The ignored path uses the platform separator (sub\b.mkv on Windows), and leaving
                // that file out drops the total from 12 to 5.
                var downloader = Create(torrent, folder.Path, Path.Combine("sub", "b.mkv"));
                Assert.Equal("ignore", downloader.Title);
                Assert.Equal(5, downloader.TotalLength);
            }
        }

        [Fact]
        public void IdentityIsTheUpperCaseSha1OfTheInfoDictionary()
        {
            using (var folder = new TempFolder())
            using (var sha1 = SHA1.Create())
            {
                var info = Info("identity", new byte[20]);
                var torrent = WriteTorrent(folder.Path, info);
                // "X2" gives two upper-case hex digits per byte, so the 20-byte SHA-1 becomes 40
                // characters, and the identity taken from the path and the one taken from the
                // downloader must both equal it.
                var expected = string.Concat(sha1.ComputeHash(info).Select(b => b.ToString("X2")));

                Assert.Equal(expected, Engine.GetIdentify(torrent));
                Assert.Equal(expected, Create(torrent, folder.Path).GetIdentify());
            }
        }

        [Fact]
        public async Task StartPauseAndStopRaiseTheMappedStates()
        {
            using (var folder = new TempFolder())
            {
                var downloader = Create(WriteTorrent(folder.Path, Info("states", new byte[20])), folder.Path);
                var changes = new List<DownloadStateChangedEventArgs>();
                // The handler may run off the test's thread, so each add is locked.
                downloader.DownloadStateChanged += (sender, e) => { lock (changes) changes.Add(e); };

                await downloader.Start();
                Assert.Equal(DownloadState.Downloading, downloader.State);
                await downloader.Pause();
                await downloader.Stop();

                Assert.Equal(new[] { DownloadState.Hashing, DownloadState.Downloading, DownloadState.Paused, DownloadState.Stopping, DownloadState.Stopped },
                    changes.Select(e => e.NewState).ToArray());
                // Each OldState should be the previous NewState, starting from Stopped; the second
                // change, for example, goes from Hashing to Downloading.
                Assert.Equal(new[] { DownloadState.Stopped }.Concat(changes.Select(e => e.NewState).Take(4)).ToArray(), changes.Select(e => e.OldState).ToArray());
                Assert.All(changes, e => Assert.Same(downloader, e.Downloader));
            }
        }

        [Fact]
        public async Task CompleteDataOnDiskIsSeededWithFullProgress()
        {
            using (var folder = new TempFolder())
            using (var sha1 = SHA1.Create())
            {
                // The only piece hash is the SHA-1 of "helloworld!!", which is the 12 bytes of
                // a.txt and then sub/b.mkv in file order, all inside one 16384-byte piece.
                var torrent = WriteTorrent(folder.Path, Info("complete", sha1.ComputeHash(Encoding.ASCII.GetBytes("helloworld!!"))));
                // The files go under folder/complete because the torrent's name becomes the top
                // folder inside the save path.
                Directory.CreateDirectory(Path.Combine(folder.Path, "complete", "sub"));
                File.WriteAllText(Path.Combine(folder.Path, "complete", "a.txt"), "hello");
                File.WriteAllText(Path.Combine(folder.Path, "complete", "sub", "b.mkv"), "world!!");
                var downloader = Create(torrent, folder.Path);

                await downloader.Start();

                Assert.Equal(DownloadState.Seeding, downloader.State);
                Assert.Equal(12, downloader.TotalDownloaded);
                Assert.Equal(1.0, downloader.Progress);
                await downloader.Stop();
            }
        }

        [Fact]
        public void CheckValidAcceptsOnlyAnExistingTorrentFile()
        {
            using (var folder = new TempFolder())
            {
                var torrent = WriteTorrent(folder.Path, Info("valid", new byte[20]));
                var other = Path.Combine(folder.Path, "test.txt");
                // The copy has the same bytes as the torrent, so its refusal rests on its name and
                // not on its content.
                File.Copy(torrent, other);

                Assert.True(Engine.CheckValid(torrent));
                Assert.False(Engine.CheckValid(other));
                Assert.False(Engine.CheckValid(Path.Combine(folder.Path, "missing.torrent")));
            }
        }

        [Fact]
        public void AFileThatIsNoTorrentGivesNoDownloader()
        {
            using (var folder = new TempFolder())
            {
                var path = Path.Combine(folder.Path, "bad.torrent");
                File.WriteAllText(path, "not a torrent");

                // Content that does not parse gives null instead of throwing.
                Assert.Null(Create(path, folder.Path));
            }
        }
    }
}
