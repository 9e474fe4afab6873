/*
 * Checks the comment filter and the TV comment scheduler through the client's bound managers and
 * context. The scheduler is an internal type reached by reflection: a test sets its static
 * performance level, builds it with a CommentSource that records every fetch, and reads what it
 * hands to the context's comment collection. Each test restores the level, the context's match and
 * the collection in a finally block, because these are shared with the other classes in the
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.DmEngine;
using Torlatro.Tests.Managers;
using Xunit;
using Zensatec.ClientModel;

namespace Torlatro.Tests.Playback
{
    /// <summary>
    /// The comment filter and the TV comment scheduler, through the managers as the program binds them.
    /// </summary>
    [Collection(nameof(ClientConfiguration))]
    public class PlaybackManagerTests
    {
        /// <summary>
        /// Taking the fixture makes xUnit create the shared ManagerFixture before these tests run
        /// (server started, endpoint set, managers bound); the fixture is not used otherwise.
        /// </summary>
        public PlaybackManagerTests(ManagerFixture fixture)
        {
        }

        static VisualDmItem Comment(TextMode mode, string user, string message) =>
            new VisualDmItem(new DmItem { Mode = mode, UserID = user, Message = message });

        [Fact]
        public async Task A_filter_rule_hides_only_the_comments_it_names()
        {
            var filter = ManagerFixture.Get<IFilterManager>();
            string user = Guid.NewGuid().ToString("N");
            // top's user id is scrolling's id followed by "2", so it starts with the same
            // characters.
            var top = Comment(TextMode.Top, user + "2", "top");
            var scrolling = Comment(TextMode.Normal, user, "scrolling");
            var bottom = Comment(TextMode.Bottom, "1", "bottom");
            var items = new[] { top, scrolling, bottom };

            // false hides the Top comments alone, and true shows them again.
            await filter.SetTextModeFilter(items, TextMode.Top, false);
            Assert.Equal(new[] { true, false, false }, items.Select(i => i.Ignored));
            await filter.SetTextModeFilter(items, TextMode.Top, true);
            Assert.DoesNotContain(items, i => i.Ignored);

            // As the comment list's 屏蔽用户 builds it: the user alone, not one whose id starts alike.
            var rule = new FilterItem { FilterString = "user:" + user + " ", IsRegex = false };
            filter.CustomFilterCollection.Add(rule);
            try
            {
                await filter.ApplyFilterAndSave(items);
                Assert.Equal(new[] { false, true, false }, items.Select(i => i.Ignored));
            }
            finally
            {
                filter.CustomFilterCollection.Remove(rule);
            }
        }

        /// <summary>
        /// Records every from value it is asked with. It returns both comments only when from is 0
        /// and an empty list otherwise; ID 9 is the highest it hands out. Delay holds each reply
        /// back.
        /// </summary>
        class CommentSource : ICommentManager
        {
            public readonly List<long> AskedFrom = new List<long>();
            public int Delay;

            public async Task<List<DmItem>> GetComments(string id, long from = 0L)
            {
                lock (AskedFrom) AskedFrom.Add(from);
                var comments = from > 0 ? new List<DmItem>() : new List<DmItem>
                {
                    new DmItem { ID = 5, Time = 0, Message = "live" },
                    new DmItem { ID = 9, Time = 3, Message = "timed" }
                };
                await Task.Delay(Delay);
                return comments;
            }

            public Task SendComment(DmItem dmItem) => throw new NotSupportedException();

            public Task SendCommentsInCache(Func<MatchResult[], string, MatchResult> chooseMatch) => throw new NotSupportedException();
        }

        [Fact]
        public void The_scheduler_hands_fetched_comments_to_the_player_at_the_live_clock_and_asks_only_for_newer_ones()
        {
            var context = ManagerFixture.Get<IContext>();
            var source = new CommentSource();
            var added = new List<VisualDmItem>();
            EventHandler<DmItemChangedEventArgs> onChanged = (s, e) => { lock (added) added.AddRange(e.NewAddedDmItems); };
            var type = typeof(Torlatro.Acplay.Client.Model.ManagerRegister).Assembly.GetType("Torlatro.Acplay.Client.Player.DanmakuScheduler");
            var setLevel = type.GetMethod("SetPerformanceLevel");
            var previousMatch = context.CurrentMatch;
            context.CurrentMatch = null;
            context.VisualItemCollection.VisualDmItemsChanged += onChanged;
            // Level 3: a clock tick every 200 ms and a fetch every second; the first fetch, at once, finds no match.
            setLevel.Invoke(null, new object[] { 3 });
            // Built with the fake source and the shared context; the constructor's third argument
            // is null.
            var scheduler = (IDisposable)Activator.CreateInstance(type, source, context, null);
            try
            {
                // The elapsed time is in milliseconds: 60000 puts the comment clock at 60 s.
                type.GetMethod("SetElapsedTime").Invoke(scheduler, new object[] { 60000f });
                context.CurrentMatch = new MatchResult { EpisodeId = "12340001" };
                Thread.Sleep(2700);
                float elapsed = (float)type.GetMethod("GetElapsedTime").Invoke(scheduler, null);
                Assert.True(elapsed > 60000f);

                lock (added)
                {
                    Assert.Equal(new[] { "live", "timed" }, added.Select(c => c.Message).OrderBy(m => m));
                    float live = added.Single(c => c.Message == "live").Time;
                    // "live" has Time 0 and is placed at the live clock: 60 s plus up to 2.7 s of
                    // ticks, hence 60 to 63. "timed" keeps its own 3 s.
                    Assert.InRange(live, 60f, 63f);
                    Assert.Equal(3f, added.Single(c => c.Message == "timed").Time);
                }
                lock (source.AskedFrom)
                {
                    Assert.Equal(0L, source.AskedFrom[0]);
                    Assert.True(source.AskedFrom.Count > 1);
                    // The first fetch asks from 0, and every later one asks from 9, the highest ID
                    // received.
                    Assert.All(source.AskedFrom.Skip(1), from => Assert.Equal(9L, from));
                }
            }
            finally
            {
                scheduler.Dispose();
                // The performance level is static, so it is reset for the other tests.
                setLevel.Invoke(null, new object[] { 0 });
                context.VisualItemCollection.VisualDmItemsChanged -= onChanged;
                context.VisualItemCollection.ClearVisualDmItems();
                context.CurrentMatch = previousMatch;
            }
        }

        [Fact]
        public void A_fetch_slower_than_the_fetch_interval_is_not_asked_again_while_it_runs()
        {
            var context = ManagerFixture.Get<IContext>();
            // A 1500 ms reply is longer than the one-second fetch interval at level 3.
            var source = new CommentSource { Delay = 1500 };
            var type = typeof(Torlatro.Acplay.Client.Model.ManagerRegister).Assembly.GetType("Torlatro.Acplay.Client.Player.DanmakuScheduler");
            var setLevel = type.GetMethod("SetPerformanceLevel");
            var previousMatch = context.CurrentMatch;
            context.CurrentMatch = new MatchResult { EpisodeId = "12340001" };
            setLevel.Invoke(null, new object[] { 3 });
            var scheduler = (IDisposable)Activator.CreateInstance(type, source, context, null);
            try
            {
                // In 2.7 s the first fetch finishes at about 1.5 s. Exactly one fetch from 0 means
                // none overlapped it, and "live" is added only once.
                Thread.Sleep(2700);
                lock (source.AskedFrom)
                    Assert.Single(source.AskedFrom, from => from == 0L);
                Assert.Single(context.VisualItemCollection.VisualDmItems, c => c.Message == "live");
            }
            finally
            {
                scheduler.Dispose();
                setLevel.Invoke(null, new object[] { 0 });
                context.VisualItemCollection.ClearVisualDmItems();
                context.CurrentMatch = previousMatch;
            }
        }
    }
}
