/*
 * Copies the match and related cache entries that CacheEntityManager holds in memory into the
 * accessor-backed store, then deletes the old data files in the current directory. Each file is
 * handled on its own: if it exists, every entry of the matching manager is written concurrently
 * through TaskEx.WhenAll, and the file is deleted after that. CanExecute reports true while either
 * file is still present.
 */
using System;
using System.Linq;
using Zensatec.ClientModel;
using Torlatro.Injection;
using System.IO;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Zensatec.ClientModel.Cache;
using Zensatec.Cache.Accessor;
using System.Threading.Tasks;
using Torlatro.Acplay.Client.Model.Implementation;
using Zensatec.Cache.Entity;

namespace Torlatro.Acplay.Client.Command
{
    public class UpdateCacheBackgroundCommand : GeneralInjected, IBackgroundCommand
    {
        [Inject]
        public ICacheEntityManager CacheEntityManager { get; set; }
        [Inject]
        public IMatchCacheAccessor MatchCacheAccessor { get; set; }
        [Inject]
        public IRelatedCacheAccessor RelatedCacheAccessor { get; set; }

        #region Command execution.
        public async Task Execute(object parameter)
        {
            // The file only decides whether this step runs. The matches written come from the
            // match cache manager, not from reading this file.
            if (File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + "MatchMemory.data"))
            {
                // All AddOrUpdate calls start together and run in no set order. If one fails, the
                // await throws, and the related section below is skipped as well.
                await TaskEx.WhenAll(CacheEntityManager.MatchCacheManager.CacheEntities.Select(
                    async mce =>
                    {
                        // The cache key becomes the file path of the stored match entity.
                        await MatchCacheAccessor.AddOrUpdate(mce.Match.ToMatchEntity(new Zensatec.ClientModel.FileInformation()
                        {
                            FilePath = mce.Key
                        }));
                    }));
                // Removing the old file makes CanExecute return false afterwards, so the migration
                // runs only while an old cache file is present. It is removed only once every match
                // is written; a failed write leaves it for the next run.
                File.Delete(Environment.CurrentDirectory + Path.DirectorySeparatorChar + "MatchMemory.data");
            }
            if (File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + "RelatedMemory.data"))
            {
                await TaskEx.WhenAll(CacheEntityManager.RelatedCacheManager.CacheEntities.Select(
                    async rce =>
                    {
                        // All related items of this entry share this one FileInformation.
                        var fileInfo = new FileInformation()
                        {
                            FilePath = rce.Key
                        };
                        // Each entry's related items go to the accessor as one array in a single
                        // call.
                        await RelatedCacheAccessor.AddRelated(rce.RelatedItems.Select(
                            ri => ri.ToRelatedEntity(fileInfo)).ToArray());
                    }));
                File.Delete(Environment.CurrentDirectory + Path.DirectorySeparatorChar + "RelatedMemory.data");
            }
        }

        /// <summary>
        /// This never awaits anything, so the result is ready when the call returns.
        /// </summary>
        public async Task<bool> CanExecute(object parameter)
        {
            return File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + "MatchMemory.data")
                || File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + "RelatedMemory.data");
        }
        #endregion
    }
}
