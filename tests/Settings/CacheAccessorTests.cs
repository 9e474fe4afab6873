/*
 * Each accessor keeps its records in the folder it is given. Each test writes through one instance
 * and reads back through a new one on the same folder, which shows the data reached disk and is
 * not held only in memory. The calls return tasks, and the tests block on Wait or Result so each
 * step ends before the next one reads. The cases cover replacing a record, lookups that find
 * nothing, removal and clearing.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zensatec.Cache.Accessor;
using Zensatec.Cache.Entity;

namespace Torlatro.Tests.Settings
{
    public class CacheAccessorTests
    {
        [Fact]
        public void MatchIsFoundByHashOrNameReplacedAndCleared()
        {
            using (var folder = new TempFolder())
            {
                var cache = new MatchCacheAccessor(folder.Path);
                cache.AddOrUpdate(new MatchEntity { FileHash = "ABC", FileName = "ep01.mkv", EID = 101, ATitle = "Show" }).Wait();
                // An empty match is stored with an empty hash, so only its file name can reach it.
                var empty = new MatchEntity { FileHash = "", FileName = "clip.mp4", EID = 7 };
                empty.MarkAsEmptyMatch();
                cache.AddOrUpdate(empty).Wait();
                // Same hash as the first entry, so this replaces it even under a file name in
                // different case: EID 101 is gone and 102 is found by either key.
                cache.AddOrUpdate(new MatchEntity { FileHash = "ABC", FileName = "EP01.mkv", EID = 102 }).Wait();

                var fresh = new MatchCacheAccessor(folder.Path);
                // The hash lookup ignores case: abc finds the entry stored as ABC.
                Assert.Equal(102, fresh.FindMatchByHash("abc").Result.EID);
                Assert.Equal(102, fresh.FindMatchByName("ep01.mkv").Result.EID);
                Assert.True(fresh.FindMatchByName("clip.mp4").Result.IsEmptyMatch());
                // An empty hash finds nothing, even though clip.mp4 was stored with one.
                Assert.Null(fresh.FindMatchByHash("").Result);
                // An unknown name gives null, not an exception.
                Assert.Null(fresh.FindMatchByName("other.mkv").Result);

                fresh.ClearAllMatch().Wait();
                Assert.Null(fresh.FindMatchByName("ep01.mkv").Result);
                // A new accessor finds nothing either, so clearing also reached the stored data.
                Assert.Null(new MatchCacheAccessor(folder.Path).FindMatchByHash("ABC").Result);
            }
        }

        [Fact]
        public void EpisodeCommentsAreKeptReplacedAndCleared()
        {
            using (var folder = new TempFolder())
            {
                var cache = new CommentCacheAccessor(folder.Path);
                cache.AddComments(5, new List<CommentEntity> { new CommentEntity { CID = 1, Message = "a" }, new CommentEntity { CID = 2, Message = "b" } }).Wait();
                // A second AddComments for the same EID replaces the earlier list rather than
                // adding to it. Only c remains, and its fractional Time survives the reload.
                cache.AddComments(5, new List<CommentEntity> { new CommentEntity { CID = 3, Message = "c", Time = 1.5 } }).Wait();
                cache.AddComments(6, new List<CommentEntity> { new CommentEntity { CID = 4 } }).Wait();

                var kept = new CommentCacheAccessor(folder.Path).FindCommentsOfEid(5).Result;
                Assert.Equal("c", Assert.Single(kept).Message);
                Assert.Equal(1.5, kept[0].Time);
                // An EID with no comments gives an empty list, not null.
                Assert.Empty(cache.FindCommentsOfEid(9).Result);

                cache.ClearComments().Wait();
                // ClearComments removed the comments of every EID, not just EID 5.
                Assert.Empty(cache.FindCommentsOfEid(6).Result);
            }
        }

        [Fact]
        public void QueuedCommentsGetTheirOwnIdsAndAreTakenOffTheQueue()
        {
            using (var folder = new TempFolder())
            {
                var queue = new SendCommentCacheAccessor(folder.Path);
                Assert.False(queue.HasAnyCache().Result);
                // Ids are handed out in order, starting at 1.
                Assert.Equal(1, queue.AddSendComment(new SendCommentEntity { FileName = "ep01.mkv", Message = "a" }).Result);
                Assert.Equal(2, queue.AddSendComment(new SendCommentEntity { FileName = "ep01.mkv", Message = "b" }).Result);
                queue.RemoveSendCommentCache(1).Wait();

                var fresh = new SendCommentCacheAccessor(folder.Path);
                Assert.True(fresh.HasAnyCache().Result);
                Assert.Equal("b", Assert.Single(fresh.GetAllSendCommentCache().Result).Message);
                // After the reload, the next id is 3, one past the highest id given so far, even
                // though id 1 was removed. A queued comment needs no file name.
                Assert.Equal(3, fresh.AddSendComment(new SendCommentEntity { Message = "c" }).Result);

                // As the Cache settings page empties the queue.
                fresh.GetAllSendCommentCache().Result.ForEach(c => fresh.RemoveSendCommentCache(c.CID).Wait());
                Assert.False(new SendCommentCacheAccessor(folder.Path).HasAnyCache().Result);
            }
        }

        [Fact]
        public void RelatedSourcesAreKeptPerFileReplacedByUrlAndRemoved()
        {
            using (var folder = new TempFolder())
            {
                var cache = new RelatedCacheAccessor(folder.Path);
                // Entries are keyed by file name and URL, so the same URL under ep02.mkv is a
                // separate entry.
                cache.AddRelated(new RelatedEntity { FileName = "ep01.mkv", Url = "http://a/1", Shift = 1 },
                                 new RelatedEntity { FileName = "ep01.mkv", Url = "http://b/2" },
                                 new RelatedEntity { FileName = "ep02.mkv", Url = "http://a/1" }).Wait();
                // Same file and URL as the first entry, so it replaces that entry and Shift
                // becomes 2.5.
                cache.AddRelated(new RelatedEntity { FileName = "ep01.mkv", Url = "http://a/1", Shift = 2.5 }).Wait();
                // Removal matches on file name and URL; the Shift of the passed entity is left
                // unset.
                cache.RemoveRelated(new RelatedEntity { FileName = "ep01.mkv", Url = "http://b/2" }).Wait();

                var fresh = new RelatedCacheAccessor(folder.Path);
                var kept = Assert.Single(fresh.FindRelatedByFileName("ep01.mkv").Result);
                Assert.Equal(2.5, kept.Shift);
                Assert.Single(fresh.FindRelatedByFileName("ep02.mkv").Result);

                fresh.ClearAllRelated().Wait();
                Assert.Empty(fresh.FindRelatedByFileName("ep02.mkv").Result);
            }
        }

        [Fact]
        public void PlayListKeepsItsOrderAcrossRuns()
        {
            using (var folder = new TempFolder())
            {
                var list = new PlayListAccessor(folder.Path);
                list.AddToPlayList(@"C:\v\ep01.mkv").Wait();
                // Single paths, lists and arrays are all appended at the end, in the order given.
                list.AddToPlayList(new List<string> { @"C:\v\ep10.mkv", @"C:\v\ep02.mkv" }).Wait();
                Assert.Equal(1, list.RemoveFromPlayList(@"C:\v\ep10.mkv").Result);
                list.AddToPlayList(new[] { @"C:\v\ep03.mkv" }).Wait();

                var fresh = new PlayListAccessor(folder.Path);
                // The insertion order is kept, not sorted: ep01, ep02, ep03 once ep10 has left.
                Assert.Equal(new[] { @"C:\v\ep01.mkv", @"C:\v\ep02.mkv", @"C:\v\ep03.mkv" }, fresh.ReadPlayList().Result);

                fresh.ClearPlayList().Wait();
                Assert.Empty(new PlayListAccessor(folder.Path).ReadPlayList().Result);
            }
        }

        [Fact]
        public void RecentPlayGivesTheLastExitTimeUntilRemoved()
        {
            using (var folder = new TempFolder())
            {
                var recent = new RecentPlayAccessor(folder.Path);
                recent.AddRecentPlay(new RecentPlayEntity { FilePath = @"C:\v\ep01.mkv", ExitTime = 90 }).Wait();
                // A second entry for the same path replaces the exit time 90 with 120.5.
                recent.AddRecentPlay(new RecentPlayEntity { FilePath = @"C:\v\ep01.mkv", ExitTime = 120.5f }).Wait();

                var fresh = new RecentPlayAccessor(folder.Path);
                Assert.Equal(120.5f, fresh.GetExitTimeOfFile(@"C:\v\ep01.mkv").Result);
                // A file that was never recorded reports 0 instead of failing.
                Assert.Equal(0f, fresh.GetExitTimeOfFile(@"C:\v\ep02.mkv").Result);

                fresh.RemoveRecentPlay(@"C:\v\ep01.mkv").Wait();
                Assert.Equal(0f, new RecentPlayAccessor(folder.Path).GetExitTimeOfFile(@"C:\v\ep01.mkv").Result);
            }
        }
    }
}
