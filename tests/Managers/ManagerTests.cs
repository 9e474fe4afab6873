/*
 * Runs the client's managers against a local StandInServer.Server, built from a service.json and a
 * comments folder that ManagerFixture writes into a temporary folder. The fixture points the
 * client's process-wide endpoint at that server and binds the managers into the default injection
 * context. Each test then resolves a manager through Get and checks one path: matching, sending
 * and queueing comments, filtering, signing in, play lists, resume times, updates and background
 * commands. All these classes share one fixture and run one at a time, so a test that changes
 * global settings restores them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Torlatro.Acplay.Client.Model;
using Torlatro.Acplay.Client.Pages.Settings;
using Torlatro.Acplay.ClientLibrary;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.DmEngine;
using Torlatro.Injection;
using Xunit;
using Zensatec.ClientModel;
using Zensatec.Configuration;

namespace Torlatro.Tests.Managers
{
    /// <summary>
    /// The stand-in server as the online service, and the managers bound as the program binds them.
    /// </summary>
    public sealed class ManagerFixture : IDisposable
    {
        /// <summary>
        /// These mirror the single user in service.json: signing in as 7 with token 77 succeeds,
        /// and any other token is refused.
        /// </summary>
        public const int UserId = 7, Token = 77;

        /// <summary>
        /// Data holds the server's service folder and Media holds the video files the tests create;
        /// Dispose removes both.
        /// </summary>
        public TempFolder Data { get; } = new TempFolder();
        public TempFolder Media { get; } = new TempFolder();
        public StandInServer.Server Server { get; }

        /// <summary>A video file the catalog knows by its hash, as episode 12340001.</summary>
        public string KnownFile { get; }

        public ManagerFixture()
        {
            // A name unique to this run, since the program's caches outlive it.
            KnownFile = Path.Combine(Media.Path, "clip-" + Guid.NewGuid().ToString("N") + ".mkv");
            // 5000 bytes that cycle through 0..255, because the byte cast wraps i (256 becomes 0
            // again). The catalog lists this size and hash under another name, other.mkv, so a
            // match can only come from the hash.
            File.WriteAllBytes(KnownFile, Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
            var service = Directory.CreateDirectory(Path.Combine(Data.Path, "service")).FullName;
            File.WriteAllText(Path.Combine(service, "service.json"), @"{
  ""Animes"": [ { ""AnimeId"": 1234, ""Title"": ""Sample Anime"", ""Type"": 1, ""Episodes"": [
    { ""EpisodeId"": 12340001, ""Title"": ""Start"", ""Files"": [ { ""FileName"": ""other.mkv"", ""Hash"": """ + HashOf(KnownFile) + @""", ""FileSize"": 5000 } ] },
    { ""EpisodeId"": 12340002, ""Title"": ""Next"" } ] } ],
  ""Users"": [ { ""UserId"": 7, ""Token"": 77, ""ScreenName"": ""tester"", ""UserType"": """" } ],
  ""Releases"": { ""Stable"": { ""Version"": ""2.0.0.0"", ""FileName"": ""update.zip"" } },
  ""Plugins"": [ { ""FileName"": ""Zensatec.Provider.TucaoProvider.dll"", ""Version"": ""20990101"" } ],
  ""Filter"": [ { ""FilterString"": ""spam"", ""IsRegex"": false } ]
}");
            Directory.CreateDirectory(Path.Combine(service, "comments"));
            // Comments are stored per episode in a file named after the episode id: here one
            // comment, "first", at 1.5 s.
            File.WriteAllText(Path.Combine(service, "comments", "12340001.json"),
                @"[ { ""ID"": 1, ""Time"": 1.5, ""Mode"": 1, ""Color"": 255, ""UserID"": ""1"", ""Message"": ""first"" } ]");
            Server = new StandInServer.Server(Data.Path);
            Server.Start();
            // The endpoint is global configuration, and the managers are bound right after it is
            // set, so the managers tests resolve talk to this server.
            ClientConfiguration.Current.EndPoint = Server.EndPoint;
            ManagerRegister.RegisterInjection();
        }

        public static T Get<T>()
        {
            // Resolves by type from the default context; the cast throws InvalidCastException if
            // the bound object isn't a T.
            return (T)InjectionContext.Default.Resolve(typeof(T));
        }

        /// <summary>The service's file hash: MD5 of the first 16 MiB, zero-padded.</summary>
        public static string HashOf(string file)
        {
            // The buffer is always 16 MiB. A shorter file leaves zeros after it, so the 5000-byte
            // file hashes as its own bytes followed by 16,772,216 zero bytes. A longer file adds
            // only its first 16 MiB, though it is read whole into memory.
            var buffer = new byte[16 * 1024 * 1024];
            var bytes = File.ReadAllBytes(file);
            Array.Copy(bytes, buffer, Math.Min(bytes.Length, buffer.Length));
            // Lowercase hex, two characters per byte, so 32 characters for MD5's 16 bytes.
            return string.Concat(MD5.Create().ComputeHash(buffer).Select(b => b.ToString("x2")));
        }

        public void Dispose()
        {
            // The server is stopped before Data, the folder it was started on, is deleted.
            Server.Dispose();
            Data.Dispose();
            Media.Dispose();
        }
    }

    /// <summary>
    /// The tests that set ClientConfiguration.Current run one at a time; the managers' tests among them share one
    /// stand-in service.
    /// </summary>
    [CollectionDefinition(nameof(ClientConfiguration))]
    public class ClientConfigurationCollection : ICollectionFixture<ManagerFixture>
    {
    }

    /// <summary>
    /// The shared collection name gives these tests the one ManagerFixture, and xUnit runs them one
    /// at a time with every other class in that collection.
    /// </summary>
    [Collection(nameof(ClientConfiguration))]
    public class ManagerTests
    {
        private readonly ManagerFixture fixture;

        public ManagerTests(ManagerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Polls read until done holds, with at most 50 more reads 100 ms apart (about 5 s). It
        /// returns the last value even when done never held, so the caller's own assertion reports
        /// the failure.
        /// </summary>
        private static async Task<T> Eventually<T>(Func<Task<T>> read, Func<T, bool> done)
        {
            var value = await read();
            for (int i = 0; i < 50 && !done(value); i++)
            {
                await Task.Delay(100);
                value = await read();
            }
            return value;
        }

        [Fact]
        public async Task A_file_is_matched_to_its_episode_and_kept_in_the_match_cache()
        {
            var matches = ManagerFixture.Get<IMatchManager>();
            var file = new FileInformation { FilePath = fixture.KnownFile };

            // useCache: false sends the lookup to the service, which knows this file only by its
            // hash.
            var found = await matches.GetMatches(file, useCache: false);
            Assert.Equal("12340001", Assert.Single(found).EpisodeId);

            // A fresh FileInformation with the same path then asks only the cache (useService:
            // false), so the title must come from what PostMatch stored.
            Assert.True(await matches.PostMatch(found[0], file));
            var cached = await matches.GetMatches(new FileInformation { FilePath = fixture.KnownFile }, useCache: true, useService: false);
            Assert.Equal("Sample Anime", Assert.Single(cached).AnimeTitle);
        }

        [Fact]
        public async Task Comments_are_fetched_and_a_refused_comment_is_queued_then_sent_from_the_queue()
        {
            var comments = ManagerFixture.Get<ICommentManager>();
            var context = ManagerFixture.Get<IContext>();
            Assert.Equal("first", Assert.Single(await comments.GetComments("12340001")).Message);

            var match = new MatchResult { EpisodeId = "12340002", AnimeTitle = "Sample Anime", EpisodeTitle = "Next", Type = 1 };
            var video = Path.Combine(fixture.Media.Path, "queued-" + Guid.NewGuid().ToString("N") + ".mkv");
            // SendComment takes only the comment, so the episode it goes to comes from the state
            // set here: a cached match for a video path that is never created, and the context's
            // current file and match.
            await ManagerFixture.Get<Zensatec.Cache.Accessor.IMatchCacheAccessor>().AddOrUpdate(
                Torlatro.Acplay.Client.Model.Implementation.CacheEntityExtensions.ToMatchEntity(match, new FileInformation { FilePath = video }));
            context.CurrentFile = new FileInformation { FilePath = video };
            context.CurrentMatch = match;

            await comments.SendComment(new DmItem { Message = "sent", Mode = TextMode.Normal, Time = 2, UserID = "*" });
            Assert.Contains(await comments.GetComments("12340002"), c => c.Message == "sent");

            // A service that can't be reached refuses the comment: it waits in the queue.
            var endPoint = ClientConfiguration.Current.EndPoint;
            // Nothing answers on loopback port 1. The endpoint is put back in the finally block,
            // so even a throw from SendComment leaves later steps and tests on the real server.
            ClientConfiguration.Current.EndPoint = "http://127.0.0.1:1/";
            try
            {
                await comments.SendComment(new DmItem { Message = "later", Mode = TextMode.Normal, Time = 3, UserID = "*" });
            }
            finally
            {
                ClientConfiguration.Current.EndPoint = endPoint;
            }
            // The refused comment must sit in the send queue and be absent from the server's
            // comments for the episode.
            var queue = ManagerFixture.Get<Zensatec.Cache.Accessor.ISendCommentCacheAccessor>();
            Assert.Contains(await queue.GetAllSendCommentCache(), c => c.Message == "later");
            Assert.DoesNotContain(await comments.GetComments("12340002"), c => c.Message == "later");

            // Two queued comments of a file not matched yet: the user is asked once, and both go to the chosen episode.
            string unmatched = "Sample Anime 2 " + string.Concat(Guid.NewGuid().ToString("N").Select(c => (char)('a' + Convert.ToInt32(c.ToString(), 16)))) + ".mkv";
            foreach (var message in new[] { "one", "two" })
                await queue.AddSendComment(Torlatro.Acplay.Client.Model.Implementation.CacheEntityExtensions.ToSendCommentEntity(
                    new DmItem { Message = message, Mode = TextMode.Normal, Time = 4, UserID = "*" }, unmatched));
            var asked = new List<string>();
            // The chooser gets the candidate matches and the file name, records the name under a
            // lock and returns the first candidate. asked must then hold the name exactly once:
            // one question for both queued comments, and none for "later", whose file already has
            // a cached match.
            await comments.SendCommentsInCache((results, name) => { lock (asked) asked.Add(name); return results[0]; });
            Assert.Equal(new[] { unmatched }, asked);
            Assert.Contains(await comments.GetComments("12340002"), c => c.Message == "later");
            // Both queued comments must now appear under episode 12340002, the one the first
            // candidate led to.
            Assert.Equal(new[] { "one", "two" }, (await comments.GetComments("12340002")).Select(c => c.Message).Where(m => m == "one" || m == "two").OrderBy(m => m));
            Assert.DoesNotContain(await queue.GetAllSendCommentCache(), c => c.Message == "later");
        }

        [Fact]
        public async Task The_official_filter_is_downloaded_and_a_rule_hides_a_comment()
        {
            var filters = ManagerFixture.Get<IFilterManager>();
            var context = ManagerFixture.Get<IContext>();
            // GlobalConfig is process-wide; the official filter is switched on here and left on by
            // the finally block.
            GlobalConfig.Filter.Config.DisableOfficialFilter = false;

            // Downloads the server's Filter list into the official filter configuration.
            await filters.GetOfficialFilter(true);
            Assert.Contains(GlobalConfig.Filter.Config.OfficialFilter, f => f.FilterString == "spam");

            var items = context.VisualItemCollection.AddDmItems(new[]
            {
                new DmItem { Message = "buy spam now", Mode = TextMode.Normal, UserID = "1" },
                new DmItem { Message = "nice", Mode = TextMode.Normal, UserID = "2" },
                new DmItem { Message = "rude words", Mode = TextMode.Normal, UserID = "3" }
            }).ToList();
            // AddDmItems filters as it adds: "buy spam now" is hidden by the official "spam" rule,
            // which it contains, and the other two pass.
            Assert.Equal(new[] { true, false, false }, items.Select(i => i.Ignored));

            var rule = new FilterItem { FilterString = "rude", IsRegex = false };
            filters.CustomFilterCollection.Add(rule);
            try
            {
                // The new custom rule takes effect only once the filters are reapplied here.
                await filters.ApplyFilterAndSave(items);
                Assert.Equal(new[] { true, false, true }, items.Select(i => i.Ignored));

                // The settings page's switch: the official rules stop hiding once it is turned off.
                var page = await Applied(filters, () => new FilterViewModel());
                await Applied(filters, () => page.EnableOfficialFilter = false);
                Assert.Equal(new[] { false, false, true }, items.Select(i => i.Ignored));

                // A rule raised as a pattern is matched as a regex.
                await Torlatro.EventService.EventHub.Enqueue("AddCustomFilterRegex", "^n.ce$");
                Assert.Equal(new[] { false, true, true }, items.Select(i => i.Ignored));
            }
            finally
            {
                // Restores the global switch the page turned off and drops the "rude" and regex
                // rules, so later tests start from the same filter state.
                GlobalConfig.Filter.Config.DisableOfficialFilter = false;
                filters.CustomFilterCollection.Clear();
                context.VisualItemCollection.ClearVisualDmItems();
            }
        }

        [Fact]
        public async Task Comments_added_while_the_rules_are_rebuilt_are_filtered_against_a_whole_list()
        {
            var filters = ManagerFixture.Get<IFilterManager>();
            var context = ManagerFixture.Get<IContext>();
            var official = GlobalConfig.Filter.Config.OfficialFilter;
            GlobalConfig.Filter.Config.DisableOfficialFilter = false;
            // 5000 official rules, "rule0" to "rule4999". The previous array is kept so the
            // finally block can put it back.
            GlobalConfig.Filter.Config.OfficialFilter = Enumerable.Range(0, 5000).Select(i => new FilterItem { FilterString = "rule" + i }).ToArray();
            try
            {
                // One application first, so the large list is in effect before the race begins.
                await filters.ApplyFilterAndSave(new VisualDmItem[0]);
                var until = DateTime.Now.AddSeconds(2);
                // For two seconds a background loop keeps rebuilding the rules while the test
                // thread keeps adding a "rule4999" comment. Every one of those additions must come
                // back hidden, even while a rebuild is under way.
                var rebuilding = Task.Run(async () =>
                {
                    while (DateTime.Now < until)
                        await filters.ApplyFilterAndSave(new VisualDmItem[0]);
                });
                while (DateTime.Now < until)
                    Assert.True(Assert.Single(context.VisualItemCollection.AddDmItems(new[] { new DmItem { Message = "rule4999", Mode = TextMode.Normal, UserID = "1" } })).Ignored);
                await rebuilding;
            }
            finally
            {
                GlobalConfig.Filter.Config.OfficialFilter = official;
                context.VisualItemCollection.ClearVisualDmItems();
                // Reapplies so the rules are rebuilt from the restored list rather than the 5000
                // test rules.
                await filters.ApplyFilterAndSave(new VisualDmItem[0]);
            }
        }

        /// <summary>Runs a step that applies the filters without waiting, and waits until they are applied.</summary>
        static async Task<T> Applied<T>(IFilterManager filters, Func<T> step)
        {
            // The handler is subscribed before step runs, so an event raised during step is not
            // missed. TrySetResult ignores any later events, and the finally block unsubscribes.
            // The wait has no time limit.
            var applied = new TaskCompletionSource<bool>();
            EventHandler done = (s, e) => applied.TrySetResult(true);
            filters.FilterChanged += done;
            try
            {
                T result = step();
                await applied.Task;
                return result;
            }
            finally
            {
                filters.FilterChanged -= done;
            }
        }

        [Fact]
        public async Task Signing_in_sets_the_state_and_a_played_episode_goes_into_the_history()
        {
            var users = ManagerFixture.Get<IUserManager>();
            var seen = new List<LoginStatus>();
            users.Status.LoginStatusChanged += (s, e) => seen.Add(e.NewLoginStatus);

            // Token 1 doesn't match the user's token 77, so the sign-in is refused and the status
            // stays Guest.
            Assert.False(await users.TryLogin(ManagerFixture.UserId, 1));
            Assert.Equal(LoginStatus.Guest, users.Status.LoginStatus);
            Assert.True(await users.TryLogin(ManagerFixture.UserId, ManagerFixture.Token));
            Assert.Equal(LoginStatus.LoggedIn, users.Status.LoginStatus);
            Assert.Contains(LoginStatus.LoggedIn, seen);

            // Setting a normal match on the context adds it to the history.
            ManagerFixture.Get<IContext>().CurrentMatch = new MatchResult { EpisodeId = "12340001", AnimeTitle = "Sample Anime", Type = 1 };
            // The history entry is written in the background after CurrentMatch is set, so this
            // polls for about 5 s over a window from a day before now to a day after.
            var history = await Eventually(() => users.RefreshPlayHistory(DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1)), h => h.Any());
            Assert.Equal(12340001, Assert.Single(Assert.Single(history).Episodes).EpisodeId);
        }

        [Fact]
        public async Task The_play_list_is_built_from_a_folders_episodes_in_natural_order_and_moved_through()
        {
            var folder = Directory.CreateDirectory(Path.Combine(fixture.Media.Path, "series")).FullName;
            var names = new[] { "Show 10.mkv", "Show 2.mkv", "Show 1.mkv" };
            foreach (var name in names)
                File.WriteAllText(Path.Combine(folder, name), "");
            // The play list orders a folder's episodes with the program's natural sort.
            var sorter = Type.GetType("Torlatro.Acplay.Client.Model.Utility.NaturalSorter, Torlatro.Zensatec.Provider.Acplay.Client").GetMethod("SortNaturally");
            var episodes = ((List<string>)sorter.Invoke(null, new object[] { names.Select(n => Path.Combine(folder, n)).ToArray() })).ToArray();
            Assert.Equal(new[] { "Show 1.mkv", "Show 2.mkv", "Show 10.mkv" }, episodes.Select(Path.GetFileName));
            // A digit run too long for an int still sorts as a number.
            Assert.Equal(new[] { "Show 2.mkv", "Show 99999999999.mkv" }, (List<string>)sorter.Invoke(null, new object[] { new[] { "Show 99999999999.mkv", "Show 2.mkv" } }));

            // The frame helper, which picks the media files of a folder, holds WPF types that don't load here: the play
            // list is made without it and given the sorted episodes.
            var bindings = (System.Collections.IDictionary)typeof(InjectionContext).GetField("m_bindings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(InjectionContext.Default);
            lock (bindings)
                bindings.Remove(typeof(IFrameHelperManager));
            var playList = ManagerFixture.Get<IPlayListManager>();
            playList.ResetPlayList(episodes);

            Assert.Equal(episodes, playList.PlayList);
            // Next after the middle episode is the last one; after the last there is none, and
            // previous from the middle is the first.
            Assert.Equal(episodes[2], await playList.GetNextItem(episodes[1]));
            Assert.Null(await playList.GetNextItem(episodes[2]));
            Assert.Equal(episodes[0], await playList.GetPreviousItem(episodes[1]));
            // A missing next file is skipped and dropped from the list.
            File.Delete(episodes[1]);
            Assert.Equal(episodes[2], await playList.GetNextItem(episodes[0]));
            Assert.Equal(new[] { episodes[0], episodes[2] }, playList.PlayList);

            // Stepping back in an empty list finds nothing.
            playList.ClearPlayList();
            // After ClearPlayList even a path that was in the list has no previous item.
            Assert.Null(await playList.GetPreviousItem(episodes[0]));
        }

        [Fact]
        public async Task A_recent_play_is_kept_for_resume_and_forgotten_when_removed()
        {
            var recent = ManagerFixture.Get<IRecentPlayManager>();
            var file = new FileInformation { FilePath = Path.Combine(fixture.Media.Path, "resume-" + Guid.NewGuid().ToString("N") + ".mkv") };

            // The file is never created. Resume time is stored in seconds and read back as 90f
            // through a new FileInformation with the same path, so the lookup goes by path.
            await recent.AddRecentPlay(file, TimeSpan.FromSeconds(90));
            Assert.Equal(90f, await recent.GetExitTimeOfFile(new FileInformation { FilePath = file.FilePath }));

            await recent.RemoveRecentPlay(file);
            // Once removed, the file reads as 0, the same as a file never played.
            Assert.Equal(0f, await recent.GetExitTimeOfFile(file));
        }

        [Fact]
        public async Task The_update_check_tells_a_newer_version()
        {
            var updates = ManagerFixture.Get<IUpdateManager>();

            var older = await updates.CheckProductUpdate(new Version(1, 0, 0, 0));
            Assert.True(older.HasNewVersion);
            Assert.Contains("update.zip", older.UpdatePackage);
            // An equal version is not newer.
            Assert.False((await updates.CheckProductUpdate(new Version(2, 0, 0, 0), UpdateChannel.Stable)).HasNewVersion);
        }

        /// <summary>
        /// Finds nothing, and delays each write by 200 ms before recording it. Written therefore
        /// holds an entry only if the caller awaited the write; the lock guards writes that may
        /// finish on pool threads.
        /// </summary>
        private class SlowMatchCache : Zensatec.Cache.Accessor.IMatchCacheAccessor
        {
            public readonly List<Zensatec.Cache.Entity.MatchEntity> Written = new List<Zensatec.Cache.Entity.MatchEntity>();

            public Task<Zensatec.Cache.Entity.MatchEntity> FindMatchByHash(string hash) { return Task.FromResult<Zensatec.Cache.Entity.MatchEntity>(null); }

            public Task<Zensatec.Cache.Entity.MatchEntity> FindMatchByName(string fileName) { return Task.FromResult<Zensatec.Cache.Entity.MatchEntity>(null); }

            public async Task AddOrUpdate(Zensatec.Cache.Entity.MatchEntity entity)
            {
                await Task.Delay(200);
                lock (Written)
                    Written.Add(entity);
            }

            public Task ClearAllMatch() { return Task.FromResult(0); }
        }

        [Fact]
        public async Task The_old_match_cache_is_moved_and_its_file_removed_only_once_every_match_is_written()
        {
            var command = new Torlatro.Acplay.Client.Command.UpdateCacheBackgroundCommand();
            var slow = new SlowMatchCache();
            command.MatchCacheAccessor = slow;
            var old = new Zensatec.ClientModel.Cache.MatchCacheEntity { Key = Path.Combine(fixture.Media.Path, "old.mkv"), Match = new MatchResult { EpisodeId = "12340001", AnimeTitle = "Sample Anime" } };
            command.CacheEntityManager.MatchCacheManager.AddCache(old);
            // CurrentDirectory is process-wide. The old cache file is created by a relative name,
            // so it lands in the media folder, and CanExecute reports true while that file exists.
            var folder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = fixture.Media.Path;
            try
            {
                File.WriteAllText("MatchMemory.data", "");
                Assert.True(await command.CanExecute(null));
                await command.Execute(null);
                lock (slow.Written)
                    Assert.Contains(slow.Written, m => m.FileName == "old.mkv" && m.EID == 12340001);
                // False now means the old cache file was deleted once the writes were done.
                Assert.False(await command.CanExecute(null));
            }
            finally
            {
                Environment.CurrentDirectory = folder;
                // Puts the directory back and removes the entry from the old cache manager.
                command.CacheEntityManager.MatchCacheManager.RemoveCache(old);
            }
        }

        /// <summary>
        /// Execute yields for 10 ms first, so it finishes asynchronously, and it sets Ran before
        /// throwing, so a failing command still counts as run.
        /// </summary>
        private class Command : IBackgroundCommand
        {
            public bool Can, Fails, Ran;

            public async Task Execute(object parameter)
            {
                await Task.Delay(10);
                Ran = true;
                if (Fails)
                    throw new InvalidOperationException("fails");
            }

            public Task<bool> CanExecute(object parameter)
            {
                return Task.FromResult(Can);
            }
        }

        [Fact]
        public async Task The_command_manager_runs_each_command_that_can_run_and_a_failure_stops_no_other()
        {
            var failing = new Command { Can = true, Fails = true };
            var working = new Command { Can = true };
            var idle = new Command { Can = false };

            // The awaited call must not throw: a failure from one command escaping here would fail
            // the test.
            await ManagerFixture.Get<ICommandManager>().RunCommands(new[] { failing, working, idle });

            Assert.True(failing.Ran);
            Assert.True(working.Ran);
            Assert.False(idle.Ran);
        }
    }
}
