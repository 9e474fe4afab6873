using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using OctoTorrent;
using StandInServer;
using Torlatro.Acplay.ClientLibrary;
using Torlatro.Acplay.ClientLibrary.Tool;
using Torlatro.DownloadCenter;
using Xunit;
using Zensatec.BitTorrent;
using Zensatec.Download;

namespace Torlatro.Tests.Download
{
    /// <summary>
    /// The download centre as far as it runs without WPF: its view models, its task list and the engine it
    /// drives, with the magnet service answered by the stand-in server through the proxy setting.
    /// </summary>
    [Collection(nameof(ClientConfiguration))]
    public sealed class DownloadCenterTests : IDisposable
    {
        private readonly TempFolder m_folder = new TempFolder();
        private readonly TempFolder m_data = new TempFolder();
        private readonly Server m_server;

        // One engine for all tests: each engine stops its torrents and writes its fast-resume data when the
        // process exits.
        private static readonly Lazy<BitTorrentEngine> SharedEngine = new Lazy<BitTorrentEngine>(() =>
        {
            var engine = new BitTorrentEngine();
            engine.Initialize(Path.Combine(Path.GetTempPath(), "torlatro-tests", "download-engine"), new Dictionary<string, string>());
            return engine;
        });

        private readonly BitTorrentEngine m_engine = SharedEngine.Value;

        public DownloadCenterTests()
        {
            m_server = new Server(m_data.Path);
            m_server.Start();
            // The proxy is set on ClientConfiguration.Current, which the whole process shares, and
            // xUnit does not run tests of one collection in parallel; the server is started first
            // so that its port is known.
            ClientConfiguration.Current.Proxy = new WebProxy("127.0.0.1", m_server.Port);
        }

        public void Dispose()
        {
            ClientConfiguration.Current.Proxy = null;
            m_server.Dispose();
            m_data.Dispose();
            m_folder.Dispose();
        }

        private static byte[] Bytes(params object[] parts)
        {
            return parts.SelectMany(p => p as byte[] ?? Encoding.ASCII.GetBytes((string)p)).ToArray();
        }

        /// <summary>
        /// A torrent "name" holding a.txt (5 bytes) and sub/b.mkv (7 bytes).
        /// </summary>
        private string WriteTorrent(string name)
        {
            var path = Path.Combine(m_folder.Path, name + ".torrent");
            // Unlike in the engine tests, info is the only outer key, and the trailing "ee" closes
            // both dictionaries.
            File.WriteAllBytes(path, Bytes("d4:infod5:filesl", "d6:lengthi5e4:pathl5:a.txtee", "d6:lengthi7e4:pathl3:sub5:b.mkveee",
                "4:name", name.Length + ":" + name, "12:piece lengthi16384e", "6:pieces20:", new byte[20], "ee"));
            return path;
        }

        /// <summary>
        /// Calls read every 50 ms until done accepts the value, at most 100 times (about 5
        /// seconds), then returns one more read whether done or not, so the caller's assert shows
        /// the last value seen.
        /// </summary>
        private static async Task<T> Eventually<T>(Func<T> read, Func<T, bool> done)
        {
            for (var i = 0; i < 100 && !done(read()); i++)
            {
                await Task.Delay(50);
            }
            return read();
        }

        [Fact]
        public async Task AddedTorrentBecomesATaskWithItsFilesAndIsUploaded()
        {
            var torrent = WriteTorrent("added");
            var id = m_engine.GetIdentify(torrent);

            var viewModel = new AddBtWindowViewModel(torrent) { SavePath = m_folder.Path };
            Assert.Equal("added", viewModel.TaskName);
            Assert.Equal(new[] { "a.txt", Path.Combine("sub", "b.mkv") }, viewModel.Files.Select(f => f.FilePath));
            Assert.All(viewModel.Files, f => Assert.True(f.IsChecked));

            viewModel.IsCheckVideo = true;
            // The unchecked files are joined with "|" into the Ignore option that the engine
            // reads.
            var ignore = string.Join("|", viewModel.Files.Where(f => !f.IsChecked).Select(f => f.FilePath));
            var task = new TaskItem(m_engine.CreateDownloader(torrent, viewModel.SavePath, new Dictionary<string, string> { { "Ignore", ignore } }));

            // Choosing videos only unchecks a.txt and keeps sub/b.mkv, so 7 of the 12 bytes
            // remain.
            Assert.Equal("a.txt", ignore);
            Assert.Equal("added", task.Downloader.Title);
            Assert.Equal(7, task.Downloader.TotalLength);
            var uploaded = Path.Combine(m_data.Path, "torrents", id + ".torrent");
            // The torrent reaches the server's data folder under its ID some time after the task
            // is made, so the test polls for the file.
            Assert.True(await Eventually(() => File.Exists(uploaded), e => e));
        }

        /// <summary>
        /// AddMagnetWindowViewModel reads the clipboard (WPF), so its steps are taken here as it takes them.
        /// </summary>
        [Fact]
        public async Task MagnetResolvedByTheServiceBecomesATask()
        {
            var torrent = WriteTorrent("magnet");
            var id = m_engine.GetIdentify(torrent);
            Directory.CreateDirectory(Path.Combine(m_data.Path, "torrents"));
            // The server gets the torrent under its ID first, so the magnet service has a file to
            // answer with.
            File.Copy(torrent, Path.Combine(m_data.Path, "torrents", id + ".torrent"));
            var magnet = new MagnetLink("magnet:?xt=urn:btih:" + id.ToLowerInvariant() + "&dn=magnet");

            var response = await HttpClientFactory.Default.GetHttpClient().GetAsync(
                "http://magnet-service.example/Magnet/Parse?magnet=" + Uri.EscapeDataString("magnet:?xt=urn:btih:" + magnet.InfoHash.ToHex()));
            var resolved = Path.Combine(m_folder.Path, magnet.InfoHash.ToHex() + ".torrent");
            File.WriteAllBytes(resolved, await response.Content.ReadAsByteArrayAsync());

            Assert.True(m_engine.CheckValid(resolved));
            // The served file gives the same ID, so it is the torrent copied in above.
            Assert.Equal(id, m_engine.GetIdentify(resolved));
            var task = new TaskItem(m_engine.CreateDownloader(resolved, m_folder.Path, new Dictionary<string, string> { { "Ignore", "" } }));
            // With nothing ignored, both files count: 12 bytes.
            Assert.Equal(12, task.Downloader.TotalLength);
        }

        [Fact]
        public async Task TaskStateFollowsStartAndPause()
        {
            var viewModel = new DownloadCenterViewModel(null);
            viewModel.PauseRefreshTimer();
            var task = new TaskItem(m_engine.CreateDownloader(WriteTorrent("states"), m_folder.Path, new Dictionary<string, string> { { "Ignore", "" } }));

            viewModel.StartCommand.Execute(task);
            // The state is polled because it may change after Execute returns.
            Assert.Equal(DownloadState.Downloading, await Eventually(() => task.Downloader.State, s => s == DownloadState.Downloading));
            viewModel.PauseCommand.Execute(task);
            Assert.Equal(DownloadState.Paused, await Eventually(() => task.Downloader.State, s => s == DownloadState.Paused));
        }

        /// <summary>
        /// The task list as the centre writes it (Cache/task.xml beside Cache/Torrents/ID.torrent), read on
        /// the next start: a task that was downloading comes back paused, with its ignored files left out. A task
        /// listed before it whose torrent backup is missing is left out without taking the rest with it.
        /// </summary>
        [Fact]
        public void TaskListIsReadBackOnANewStart()
        {
            // The Cache folder sits under the application's base folder, not a temp folder, so the
            // files written there are removed in the finally block.
            var cache = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache");
            var torrent = WriteTorrent("kept");
            var id = m_engine.GetIdentify(torrent);
            Directory.CreateDirectory(Path.Combine(cache, "Torrents"));
            File.Copy(torrent, Path.Combine(cache, "Torrents", id + ".torrent"), true);
            // The first task has no backup in Cache/Torrents, and the second one has.
            var saved = new List<TaskItem>
            {
                new TaskItem { Id = "0000000000000000000000000000000000000000", Title = "lost", SavePath = m_folder.Path },
                new TaskItem { Id = id, Title = "kept", State = DownloadState.Downloading, TotalBytes = 7, SavePath = m_folder.Path, Ignore = "a.txt" }
            };
            using (var stream = new FileStream(Path.Combine(cache, "task.xml"), FileMode.Create))
            {
                new XmlSerializer(typeof(List<TaskItem>)).Serialize(stream, saved);
            }

            try
            {
                // The constructor reads Cache/task.xml and rebuilds a downloader for each task
                // whose backup it finds.
                var viewModel = new DownloadCenterViewModel(null);
                viewModel.PauseRefreshTimer();

                var task = Assert.Single(viewModel.TaskCollectionOnUI);
                Assert.Equal(id, task.Id);
                Assert.Equal("kept", task.Title);
                Assert.Equal(DownloadState.Paused, task.State);
                // Ignoring "a.txt" leaves sub/b.mkv, 7 bytes, in the rebuilt downloader.
                Assert.Equal(7, task.Downloader.TotalLength);
                Assert.Equal(m_folder.Path, task.Downloader.LocalPath);
            }
            finally
            {
                File.Delete(Path.Combine(cache, "task.xml"));
                File.Delete(Path.Combine(cache, "Torrents", id + ".torrent"));
            }
        }
    }
}
