/*
 * Tests two caches of Records, each with a string key. FileCacheManager keeps all records of a
 * type in one file named after the type (folder/Record), and DirectoryCacheManager keeps one file
 * per key under folder/Record. Each test writes through one manager and reads back through a new
 * one on the same folder, and no save call is made, so both stores must persist on every change.
 */
using System.IO;
using System.Linq;
using Torlatro.Cache;
using Xunit;

namespace Torlatro.Tests.Build
{
    public class Record : CacheEntity
    {
        public string Value;
    }

    public class CacheTests
    {
        static Record Make(string key, string value) => new Record { Key = key, Value = value };

        [Fact]
        public void FileCacheKeepsFindsReplacesRemovesAndReadsBack()
        {
            using (var folder = new TempFolder())
            {
                // With the second argument true, keys are unique regardless of case, so adding "A"
                // replaces the record under "a".
                var cache = new FileCacheManager<Record>(folder.Path, true);
                cache.AddCache(Make("a", "1"));
                cache.AddCache(Make("b", "2"));
                cache.AddCache(Make("A", "3"));
                Assert.Equal("3", cache.QueryCache("a").Single().Value);
                cache.RemoveCache("b");
                Assert.Empty(cache.QueryCache("b"));

                var again = new FileCacheManager<Record>(folder.Path, true);
                // After these steps only one record is left: "a" holds 3 from "A", and "b" was
                // removed.
                Assert.Equal(new[] { "3" }, again.CacheEntities.Select(e => e.Value));
                again.RemoveAll();
                // After RemoveAll, a manager made without the flag reads nothing.
                Assert.Empty(new FileCacheManager<Record>(folder.Path).CacheEntities);
            }
        }

        [Fact]
        public void FileCacheWithRepeatedKeysKeepsEach()
        {
            using (var folder = new TempFolder())
            {
                // Without the flag, records with the same key are all kept, in the order they were
                // added.
                var cache = new FileCacheManager<Record>(folder.Path);
                cache.AddCache(Make("a", "1"));
                cache.AddCache(Make("a", "2"));
                cache.AddCache(Make(" ", "blank key dropped"));
                Assert.Equal(new[] { "1", "2" }, cache.QueryCache("a").Select(e => e.Value));
            }
        }

        [Fact]
        public void DirectoryCacheKeepsOneFilePerRecordAndReadsBack()
        {
            using (var folder = new TempFolder())
            {
                var cache = new DirectoryCacheManager<Record>(folder.Path);
                cache.AddCache(Make("a", "1"));
                cache.AddCache(Make("b", "2"));
                // A second "a" replaces its file, so two records are read back, not three.
                cache.AddCache(Make("a", "3"));

                var again = new DirectoryCacheManager<Record>(folder.Path);
                Assert.Equal("3", again.QueryCache("a").Single().Value);
                Assert.Equal(2, again.CacheEntities.Count());
                again.RemoveCache("a");
                Assert.Empty(again.QueryCache("a"));
                again.RemoveAll();
                Assert.Empty(new DirectoryCacheManager<Record>(folder.Path).CacheEntities);
            }
        }

        [Fact]
        public void CachesReadRecordsFromFilesOpenElsewhere()
        {
            using (var folder = new TempFolder())
            {
                var records = Path.Combine(folder.Path, "records");
                new FileCacheManager<Record>(folder.Path).AddCache(Make("a", "1"));
                // These calls write folder/Record and records/Record/b, the same files that are
                // held open below.
                new DirectoryCacheManager<Record>(records).AddCache(Make("b", "2"));
                // Another reader holds each file open, allowing only reads.
                using (File.Open(Path.Combine(folder.Path, "Record"), FileMode.Open, FileAccess.Read, FileShare.Read))
                using (File.Open(Path.Combine(records, "Record", "b"), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The read succeeds only if it asks for read access alone, because the other
                    // handle allows only reading.
                    Assert.Equal("1", new FileCacheManager<Record>(folder.Path).QueryCache("a").Single().Value);
                    var directory = new DirectoryCacheManager<Record>(records);
                    Assert.Equal("2", directory.QueryCache("b").Single().Value);
                    // Listing the directory still finds just the one record while its file is held
                    // open.
                    Assert.Single(directory.CacheEntities);
                }
            }
        }
    }
}
