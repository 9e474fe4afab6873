/*
 * Drives live comments for a matched episode with two thread-pool timers. One keeps a running
 * millisecond clock. The other polls the comment manager for comments newer than the last ID seen,
 * places untimed comments just after the current clock, and adds the batch to the context's visual
 * collection. The ad-log event is forwarded to the TV manager, with faults swallowed. The tick
 * period of each timer comes from the static performance level, read once at construction.
 */
using Zensatec.ClientModel;
using Torlatro.Acplay.Client;
using Torlatro.DmEngine;
using Torlatro.EventService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Torlatro.Acplay.Client.Player
{
    internal class DanmakuScheduler : IDisposable
    {
        private readonly ICommentManager commentManager;

        private readonly IContext context;

        private readonly ITvManager tvManager;

        private System.Threading.Timer clockTimer;

        private System.Threading.Timer fetchTimer;

        /// <summary>
        /// Both intervals are in milliseconds and are fixed in the constructor.
        /// </summary>
        private readonly int clockInterval;

        private readonly int fetchInterval;

        /// <summary>
        /// Highest comment ID seen so far. It starts at 0, so the first poll asks from the
        /// beginning.
        /// </summary>
        private long lastCommentId;

        /// <summary>
        /// Set to 1 while a fetch is in flight, through Interlocked.Exchange, and set back to 0 by
        /// OnFetchDone.
        /// </summary>
        private int fetching;

        /// <summary>
        /// Milliseconds accumulated by clock ticks, not read from the player.
        /// </summary>
        private float elapsedTime;

        /// <summary>
        /// Static, so every scheduler and CommentHelper share one level.
        /// </summary>
        private static int performanceLevel;
        
        public DanmakuScheduler(ICommentManager commentManager, IContext context, ITvManager tvManager)
        {
            this.commentManager = commentManager;
            this.context = context;
            this.tvManager = tvManager;
            // Levels 1 and 2 give 350/4000 ms, level 3 gives 200/1000 ms, and any other value,
            // including the unset 0, gives 100/8000 ms.
            switch (GetPerformanceLevel())
            {
                case 1:
                case 2:
                    this.clockInterval = 350;
                    this.fetchInterval = 4000;
                    break;
                case 3:
                    this.clockInterval = 200;
                    this.fetchInterval = 1000;
                    break;
                default:
                    this.clockInterval = 100;
                    this.fetchInterval = 8000;
                    break;
            }
            // A due time of 0 makes both timers fire at once and then repeat at their intervals.
            this.clockTimer = new System.Threading.Timer(this.OnClockTick, null, 0, this.clockInterval);
            this.fetchTimer = new System.Threading.Timer(this.OnFetchTick, null, 0, this.fetchInterval);
            EventHub.RegisterEventHandler<string[]>(TvConst.Comment_AddAdLog, this.OnAddAdLog);
        }

        private void OnFetchTick(object state)
        {
            // Fetching is skipped until a show is matched, and while the last fetch is still running.
            if (this.context.CurrentMatch == null || System.Threading.Interlocked.Exchange(ref this.fetching, 1) == 1)
            {
                return;
            }
            // Passing the highest ID seen so far makes each poll ask only for comments newer than
            // the last batch; the next poll starts only once this batch is handled.
            this.commentManager.GetComments(this.context.CurrentMatch.EpisodeId, this.lastCommentId).ContinueWith(this.OnCommentsLoaded).ContinueWith(this.OnFetchDone);
        }

        private void OnFetchDone(Task task)
        {
            // Runs as a continuation whatever the outcome, so a failed or cancelled fetch still
            // frees the next poll.
            this.fetching = 0;
        }

        private void OnClockTick(object state)
        {
            // With a 350 ms interval, four ticks move the clock from 0 to 1400.
            this.SetElapsedTime(this.GetElapsedTime() + this.clockInterval);
        }

        public float GetElapsedTime()
        {
            return this.elapsedTime;
        }

        public void SetElapsedTime(float value)
        {
            this.elapsedTime = value;
        }

        public static int GetPerformanceLevel()
        {
            return performanceLevel;
        }

        public static void SetPerformanceLevel(int value)
        {
            performanceLevel = value;
        }

        public void Dispose()
        {
            // The event hub has no way to unregister, so the ad-log handler added in the constructor
            // is replaced by one that ignores the log, and this scheduler is no longer held.
            EventHub.RegisterEventHandler<string[]>(TvConst.Comment_AddAdLog, IgnoreAdLog);
            this.clockTimer.Dispose();
            this.clockTimer = null;
            this.fetchTimer.Dispose();
            this.fetchTimer = null;
        }

        private Task OnAddAdLog(string[] adTexts)
        {
            // Needs CurrentMatch for the episode ID and token; failures of the call are discarded
            // through IgnoreFault.
            return this.tvManager.AddAdLog(this.context.CurrentMatch.EpisodeId, this.context.CurrentMatch.Token, adTexts).ContinueWith(IgnoreFault);
        }

        private static Task IgnoreAdLog(string[] adTexts)
        {
            // Returns a completed task so the replacement handler has the handler's shape without
            // doing any work.
            return TaskEx.FromResult(0);
        }

        private static void IgnoreFault(Task task)
        {
            if (task.Exception != null)
            {
                // The predicate accepts every inner exception, so Handle rethrows none; reading
                // Exception also marks the fault observed.
                task.Exception.Handle(IgnoreException);
            }
        }

        private static bool IgnoreException(Exception exception)
        {
            return true;
        }

        private void OnCommentsLoaded(Task<List<DmItem>> t)
        {
            if (!t.IsCompleted)
            {
                return;
            }
            // lastCommentId is left unchanged, so the next poll asks for the same range again.
            if (t.IsFaulted || t.IsCanceled)
            {
                IgnoreFault(t);
                return;
            }
            var list = t.Result.ToList();
            if (list.Count > 0)
            {
                // IDs 101, 105 and 103 give 105, so the next request starts after 105.
                this.lastCommentId = list.Max(GetCommentId);
                Random random = new Random(Environment.TickCount);
                foreach (DmItem current in from item in list
                                           where item.Time <= 0f
                                           select item)
                {
                    // Untimed comments are spread over the coming poll interval. With a clock of
                    // 12000 ms and a random offset of 2500 ms, Time becomes 14.5 seconds.
                    current.Time = (float)TimeSpan.FromMilliseconds(this.GetElapsedTime() + random.Next(0, this.fetchInterval)).TotalSeconds;
                }
                // The whole batch is added, including comments that already carried their own
                // time.
                this.context.VisualItemCollection.AddDmItems(list);
            }
        }

        private static long GetCommentId(DmItem item)
        {
            return item.ID;
        }
    }
}
