/*
 * Sends the user's comments to the comment service, shares them to the share board, and later
 * resends comments that were cached locally. SendComment caches a comment under the current file
 * name when a match is known, then sends it and removes the cache entry once the server returns an
 * item. SendCommentsInCache works through every cached entry: it resolves a match for the file
 * name from the match cache or by searching and asking the caller's chooser, stores that match,
 * resends the comment and clears the entry. Sharing checks login state and the user's sharing
 * setting on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Zensatec.ClientModel;
using FirstFloor.ModernUI.Windows.Controls;
using Torlatro.Acplay.Client.Model;
using Torlatro.Acplay.ClientLibrary.Service;
using Torlatro.DmEngine;
using Torlatro.Injection;
using Torlatro.Log;
using Zensatec.Cache.Accessor;
using Zensatec.Cache.Entity;
using Zensatec.Configuration;
using DmItem = Torlatro.DmEngine.DmItem;
using Torlatro.Share;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Torlatro.Acplay.Client.Model.Implementation
{
    internal class CommentSender : GeneralInjected, ICommentManager
    {
        [Inject]
        public IContext Context { get; set; }
        [Inject]
        public IShareManager ShareManager { get; set; }

        [Inject]
        public IUserManager UserManager { get; set; }

        [Inject]
        public ISendCommentCacheAccessor SendCommentCache { get; set; }

        [Inject]
        public IMatchCacheAccessor MatchCache { get; set; }

        /// <summary>
        /// Taken from ServiceFactory in the constructor rather than injected, so it is set before
        /// any injected property is used.
        /// </summary>
        public IMatchService matchService;

        public ICommentService commentService;

        public CommentSender()
        {
            matchService = ServiceFactory.MatchService;
            commentService = ServiceFactory.CommentService;
        }


        #region 发送弹幕
        public async Task SendComment(DmItem dmItem)
        {
            // A stream (a TV channel) has no file to match the comment again later, so its comment
            // goes straight to the server and share board with no caching.
            bool overrideCache = Context.GetLoadType() == LoadType.Uri;
            //本地弹幕替代
            if (overrideCache)
            {
                await this.SendToServer(dmItem);
                await this.ShareComment(dmItem);
                return;
            }
            // The file name is the key that SendCommentsInCache later uses to find or search a
            // match for this cached comment.
            string fileName = Context.CurrentFile.ToVideoInformation().FileName;
            // When no match is current, nothing is cached and cacheId stays 0.
            int cacheId = 0;
            if (Context.CurrentMatch != null)
            {
                var cacheEntity = dmItem.ToSendCommentEntity(fileName);
                cacheId = await SendCommentCache.AddSendComment(cacheEntity);
            }
            // A failed server call is logged and swallowed, so the cached entry survives for
            // SendCommentsInCache; sharing is skipped too, because it follows the send inside the
            // same try.
            try
            {
                Logger.Info("[发送弹幕]尝试发送弹幕至服务器");
                DmItem sentItem = await commentService.SendComment(Context.CurrentMatch, dmItem, UserManager.Status.UserId, UserManager.Status.Token);
                // A null result keeps the cache entry, yet the comment is still shared.
                if (sentItem != null)
                {
                    //从数据库移除消息
                    await SendCommentCache.RemoveSendCommentCache(cacheId);
                }
                await this.ShareComment(dmItem);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "[发送弹幕]本地缓存弹幕未发送");
            }
        }

        /// <summary>
        /// Unlike SendComment, a failure here is only logged and leaves no cached copy to resend.
        /// </summary>
        private async Task SendToServer(DmItem dmItem)
        {
            try
            {
                await commentService.SendComment(Context.CurrentMatch, dmItem, UserManager.Status.UserId, UserManager.Status.Token);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "[发送弹幕]发送弹幕至服务器失败");
            }
        }

        /// <summary>
        /// 同步发送弹幕至弹幕分享板
        /// 每一次都必须判断 是否登陆 以及用户是否启用了分享
        /// </summary>
        /// <param name="dmItem"></param>
        private async Task ShareComment(DmItem dmItem)
        {
            if (UserManager.Status.LoginStatus == LoginStatus.LoggedIn && GlobalConfig.User.Config.IsSharingComment)
            {
                string message = dmItem.Message;
                Logger.Info("[发送弹幕当剪贴板]弹幕:" + message);
                if (Context.CurrentMatch != null)
                {
                    // Appends the match titles, e.g. "hi" with anime title A and episode title E
                    // gives "hi [番名匹配](A E)"; a blank episode title gives "hi [番名匹配](A )".
                    message = string.Format("{0} [番名匹配]({1} {2})", message, Context.CurrentMatch.AnimeTitle, string.IsNullOrWhiteSpace(Context.CurrentMatch.EpisodeTitle) ? "" : "" + Context.CurrentMatch.EpisodeTitle);
                }
                // ShareText runs on a pool task; awaiting it means ShareComment finishes only
                // after sharing returns.
                await TaskEx.Run(new System.Action(() => ShareManager.ShareText(message)));
            }
        }
        #endregion 发送弹幕

        public async Task<List<DmItem>> GetComments(string id, long from = 0L)
        {
            // Passes straight through; from defaults to 0.
            return await commentService.GetComments(id, from);
        }

        #region 发送缓存弹幕
        /// <summary>
        /// 读取并发送所有缓存的弹幕
        /// </summary>
        public async Task SendCommentsInCache(Func<MatchResult[], string, MatchResult> chooseMatch)
        {
            // If chooseMatch returns null, or the search finds nothing, the cached comment is
            // deleted unsent.
            var commentsInCache = await SendCommentCache.GetAllSendCommentCache();
            // The cached comments are processed one after another, so the choice made for a file
            // name is cached before the next comment of that file is matched.
            foreach (var d in commentsInCache)
            {
                try
                {
                    MatchResult candidateMatch = null;
                    // A match already stored for the file name skips both the search and the
                    // chooser.
                    var matchEntity = await MatchCache.FindMatchByName(d.FileName);
                    if (matchEntity != null)
                    {
                        candidateMatch = matchEntity.ToMatchResult();
                    }
                    else
                    {
                        //番名不匹配则进行搜索
                        var matchResultList = await matchService.Match(new VideoInformation()
                        {
                            FileName = d.FileName,
                            Hash = "00000000000000000000000000000000"
                        }, false);
                        // An empty result leaves candidateMatch null, so the entry is removed
                        // below.
                        if (matchResultList.Count > 0)
                        {
                            candidateMatch = chooseMatch(matchResultList.ToArray(), d.FileName);
                        }
                    }
                    if (candidateMatch != null)
                    {
                        //更新番名匹配
                        await MatchCache.AddOrUpdate(candidateMatch.ToMatchEntity(new FileInformation() { FilePath = d.FileName }));

                        //发送缓存弹幕
                        try
                        {
                            // This inner try keeps the entry on a send failure, so the next call
                            // of this method retries it.
                            var resultCommentItem = await commentService.SendComment(candidateMatch, d.ToDmItem(), UserManager.Status.UserId, UserManager.Status.Token);
                            if (resultCommentItem != null)
                                SendCommentCache.RemoveSendCommentCache(d.CID).Wait();
                        }
                        catch (Exception ex)
                        {
                            Logger.Warning(ex, "[发送缓存弹幕]发送缓存弹幕时发生错误", "", 142);
                        }
                    }
                    else
                    {
                        // With no match, the comment is dropped without being sent.
                        await SendCommentCache.RemoveSendCommentCache(d.CID);
                    }
                }
                catch (Exception ex)
                {
                    // Failures in lookup, search, the chooser or the match update are logged, the
                    // entry is kept, and the loop goes on with the next comment.
                    Logger.Warning(ex, "[发送缓存弹幕]发送缓存弹幕时发生错误", "", 152);
                }
            }
        }
        #endregion
    }
}
