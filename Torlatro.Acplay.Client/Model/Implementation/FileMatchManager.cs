/*
 * Resolves a local video file to match results and related items by combining a local match cache,
 * a related-items cache and a remote match service. GetMatches fills in the file's size and a
 * content hash, then tries the cache by hash, then by file name, and only then the service.
 * GetRelateds reuses the stored hash and the same hash-then-name lookup to find the episode ID it
 * sends to the server. The post methods write to the cache first and then upload with the current
 * user's ID and token; exceptions there are logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Zensatec.ClientModel;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Log;
using Torlatro.Injection;
using System.Security.Cryptography;
using System.IO;
using Torlatro;
using Torlatro.Acplay.ClientLibrary.Service;
namespace Torlatro.Acplay.Client.Model.Implementation
{
    class FileMatchManager : GeneralInjected,IMatchManager
    {
        #region Injections
        [Inject]
        public IUserManager UserManager
        {
            get;
            set;
        }
        [Inject]
        public Zensatec.Cache.Accessor.IMatchCacheAccessor MatchCache
        {
            get;
            set;
        }
        [Inject]
        public Zensatec.Cache.Accessor.IRelatedCacheAccessor RelatedCache
        {
            get;
            set;
        }
        #endregion
        /// <summary>
        /// Assigned from the service factory in the constructor rather than injected, and public,
        /// so it can be replaced after construction.
        /// </summary>
        public Torlatro.Acplay.ClientLibrary.Service.IMatchService MatchService;
        
        public FileMatchManager()
        {
            MatchService = Torlatro.Acplay.ClientLibrary.Service.ServiceFactory.MatchService;
        }
        /// <summary>
        /// 获取当前视频信息对应的匹配，附带缓存（只读）与使用服务器功能
        /// </summary>
        /// <param name="fileInfo">视频信息</param>
        /// <param name="useCache">是否使用缓存，即先直接读取缓存视频信息，若为CachedFile则返回空匹配，若已缓存则直接使用该结果</param>
        /// <param name="useService">是否请求服务端，即在缓存读取不到时请求服务端</param>
        /// <param name="force">是否强制请求，忽略CachedFile</param>
        /// <returns>当前匹配列表</returns>
        public async Task<List<MatchResult>> GetMatches(FileInformation fileInfo, bool useCache = true, bool useService = true, bool force = false)
        {
            // The size must be set before hashing, because GetMD5Code uses it to cap how many
            // bytes it reads; FileInfo.Length throws if the file does not exist.
            fileInfo.FileSize = new FileInfo(fileInfo.FilePath).Length;
            fileInfo.Hash = await GetMD5Code(fileInfo);

            if (useCache)
            {
                // A hash hit wins over the name lookup. An entry marked as an empty match returns
                // an empty list without calling the service, even when force is true, because
                // force only reaches the service call.
                var entity = await MatchCache.FindMatchByHash(fileInfo.Hash);
                if (entity != null)
                {
                    if (entity.IsEmptyMatch()) return new List<MatchResult>();
                    {
                        var list = new List<MatchResult>();
                        list.Add(entity.ToMatchResult());
                        return  list;
                    }
                }

                // Name lookup is the fallback when no entry is stored under this hash.
                var nameEntity = await MatchCache.FindMatchByName(fileInfo.ToVideoInformation().FileName);
                if (nameEntity != null)
                {
                    if (nameEntity.IsEmptyMatch()) return new List<MatchResult>();
                    {
                        var list = new List<MatchResult>();
                        list.Add(nameEntity.ToMatchResult());
                        return list;
                    }
                }
            }
            if (useService)
            {
                // With useCache false the service is the only source; with both flags false the
                // result is always empty.
                return await MatchService.Match(fileInfo.ToVideoInformation(), force);
            }
            return new List<MatchResult>();
        }
        /// <summary>
        /// 上传匹配结果（不修改）
        /// </summary>
        /// <param name="match">匹配结果</param>
        /// <param name="fileInfo">视频信息</param>
        /// <returns>上传结果（仅当有结果上传时可能为true）</returns>
        public async Task<bool> PostMatch(MatchResult match, FileInformation fileInfo )
        {
            if (fileInfo == null || string.IsNullOrWhiteSpace(fileInfo.FilePath)) return false;
            {
                bool posted = false;
                try
                {

                    // The cache is written before the upload, so the local entry is stored even if
                    // the upload fails or throws.
                    await MatchCache.AddOrUpdate(match.ToMatchEntity(fileInfo));
                    // A null match skips the upload and returns false.
                    if (match != null) 
                        posted = await MatchService.PostMatch(match, fileInfo.ToVideoInformation(), UserManager.Status.UserId, UserManager.Status.Token);
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, "MatchManager.PostMatch", "Exception");
                }
                return posted;
            }
        }
        /// <summary>
        /// 获取扩展信息
        /// </summary>
        /// <param name="readCache">是否使用缓存，缓存可用时直接返回缓存结果，不访问服务器</param>
        public async Task<List<RelatedItem>> GetRelateds(FileInformation fileInfo,bool readCache =true)
        {

            var list = new List<RelatedItem>();
            {
                // Any cached items are returned at once, with no server call.
                if(readCache)
                {
                    var cacheList = await RelatedCache.FindRelatedByFileInfo(fileInfo);
                    list.AddRange(cacheList);
                }
                if(list.Any())
                    return list;
                // Uses fileInfo.Hash as the caller left it; this method does not compute the hash,
                // so it depends on a prior GetMatches (or equivalent) having filled it.
                var entity = await MatchCache.FindMatchByHash(fileInfo.Hash);
                if (entity == null)
                {
                    //使用文件名逆向查找
                    entity = await MatchCache.FindMatchByName(fileInfo.ToVideoInformation().FileName);
                }
                if (entity != null)
                {
                    //访问API服务器
                    try
                    {
                        // Any server error is logged, and the method returns whatever list it
                        // holds (empty on this path).
                        var cacheList=await MatchService.GetRelateds(entity.EID);
                        if (cacheList.Any())
                        {
                            //更新缓存
                            await RelatedCache.AddRelated(cacheList.Select(ri => ri.ToRelatedEntity(fileInfo)).ToArray());
                            
                            //更新下载列表
                            list = await RelatedCache.FindRelatedByFileInfo(fileInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(ex, "MatchManager.GetRelateds", "Exception");
                    }
                }
                return list;
            }
        }
        /// <summary>
        /// 上传扩展信息
        /// </summary>
        public async Task<bool> PostRelated(string filePath, string provider, string url, float shift = 0)
        {
            if (string.IsNullOrWhiteSpace(filePath)) return false;
            
            // Only the path is set, with no size or hash, so the match can be found only by file
            // name.
            FileInformation fileInfo = new FileInformation() { FilePath = filePath };
            try
            {
                await RelatedCache.AddRelated(new RelatedItem() { Provider = provider, Url = url, Shift = shift }.ToRelatedEntity(fileInfo));
                var entity = await MatchCache.FindMatchByName(fileInfo.ToVideoInformation().FileName);
                var match=entity.ToMatchResult();
                if (match != null)
                {
                    // The false flag distinguishes a normal submission from DownVoteRelated, which
                    // sends true.
                    return await MatchService.PostRelated(match.EpisodeId, provider, url, shift, false, UserManager.Status.UserId, UserManager.Status.Token);
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "MatchManager.PostRelated", "Exception");
            }
            return false;
        }
        public async Task<bool> DownVoteRelated(string episodeId, string url)
        {
            if (string.IsNullOrWhiteSpace(episodeId)) return false;
            try
            {
                // A down-vote reuses the related-post call with an empty provider, zero shift and
                // the flag set to true.
                return await MatchService.PostRelated(episodeId, "", url, 0, true, UserManager.Status.UserId, UserManager.Status.Token);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "MatchManager.DownVoteRelated", "Exception");
                return false;
            }
        }
        public async Task<List<MatchResult>> SearchMatches(SearchType type, string animeName, string episodeName) 
        {
            // Unlike the other methods, argument and service errors here are not caught and reach
            // the caller.
            if (String.IsNullOrWhiteSpace(animeName)) throw new ArgumentException("animeName");
            // A null episode name is sent as an empty string.
            episodeName = episodeName ?? "";
            {
                return await MatchService.SearchMatch(type, animeName, episodeName);
            }
        }
        public Task<SearchResponse> SearchAll(string animeName,string episodeName)
        {
            // Passed straight to the service with no validation or caching.
            return MatchService.SearchAll(animeName, episodeName);
        }
        private async Task<string> GetMD5Code(FileInformation fileInfo)
        {
            StringBuilder builder = new StringBuilder(32);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            long fileSize = fileInfo.FileSize;
            // The read is capped at 16 MiB, so only the start of a large file affects the hash.
            fileSize = Math.Min(1024L * 1024L * 16L, fileSize);
            int bufferSize = Convert.ToInt32(fileSize);
            // The buffer is always 16 MiB and the whole buffer is hashed, so for a smaller file
            // the unread tail stays zero: a 1,000-byte file hashes its 1,000 bytes followed by
            // zeros.
            var fileContent = new byte[1024 * 1024 * 16];
            using (FileStream fileStream = new FileStream(fileInfo.FilePath, FileMode.Open, FileAccess.Read))
            {
                await fileStream.ReadAsync(fileContent, 0, bufferSize);
            }
            byte[] result = await TaskEx.Run(() => md5.ComputeHash(fileContent));
            foreach (byte b in result)
            {
                int number = Convert.ToInt32(b);
                int higher = number >> 4;
                builder.Append(Convert.ToString(higher, 16));
                // Shifting left by 4 and masking with 0xff drops the high nibble, leaving the low
                // nibble. Example: byte 0xA7 (167) gives higher 167>>4 = 10 ("a") and lower (2672
                // & 0xff)>>4 = 112>>4 = 7, so "a7"; the 16-byte MD5 becomes 32 lowercase hex
                // characters.
                int lower = ((number << 4) & 0xff) >> 4;
                builder.Append(Convert.ToString(lower, 16));
            }

            return builder.ToString();
        }


    }
}
