/*
 * Drives DmTimeline by hand: a test sets CurrentTime, or starts and pauses its clock, and then
 * calls TakeDue to see which comments have come due since the last take. Due wraps that
 * set-then-take pair and returns only the messages.
 */
using System;
using System.Linq;
using System.Threading;
using Torlatro.DmEngine;
using Xunit;

namespace Torlatro.Tests.Playback
{
    public class CommentTimelineTests
    {
        static VisualDmItem Comment(float time, string message) =>
            new VisualDmItem(new DmItem { Time = time, Message = message });

        static string[] Due(DmTimeline timeline, float now)
        {
            timeline.CurrentTime = now;
            return timeline.TakeDue().Select(c => c.Message).ToArray();
        }

        [Fact]
        public void Comments_come_due_once_as_the_clock_passes_them_and_again_after_a_seek_back()
        {
            var timeline = new DmTimeline();
            // The comments are added out of time order and delivered in time order.
            timeline.Add(new[] { Comment(3, "c"), Comment(1, "a"), Comment(2, "b") });
            timeline.Begin();
            Assert.Equal(new[] { "a" }, Due(timeline, 1.5f));
            Assert.Equal(new[] { "b", "c" }, Due(timeline, 3.5f));
            // Stepping back 0.1 s without Seek delivers nothing again.
            Assert.Empty(Due(timeline, 3.4f));

            // Seeking back to 1.5 s re-arms the comments after it: "b" at 2 s comes again at 2.5
            // s, while "c" at 3 s is not yet due.
            timeline.Seek(TimeSpan.FromSeconds(1.5));
            timeline.CurrentTime = 2.5f;
            Assert.Equal(new[] { "b" }, timeline.TakeDue().Select(c => c.Message));
        }

        [Fact]
        public void A_paused_clock_stands_still_and_a_running_one_moves_on_by_itself()
        {
            var timeline = new DmTimeline();
            timeline.Add(new[] { Comment(0.1f, "a") });
            // Without Begin, a set CurrentTime stays put, and nothing is due at 0 because the
            // comment is at 0.1 s.
            timeline.CurrentTime = 0;
            Thread.Sleep(200);
            Assert.Equal(0f, timeline.CurrentTime);
            Assert.Empty(timeline.TakeDue());

            timeline.Begin();
            Thread.Sleep(200);
            Assert.Equal(new[] { "a" }, timeline.TakeDue().Select(c => c.Message));
            timeline.Pause();
            float paused = timeline.CurrentTime;
            Thread.Sleep(100);
            Assert.Equal(paused, timeline.CurrentTime);
        }

        [Fact]
        public void The_comment_time_shift_moves_every_comment()
        {
            var timeline = new DmTimeline();
            timeline.Add(new[] { Comment(10, "a") });
            // A shift of 5 plays the 10 s comment at 15 s and a shift of -5 plays it at 5 s; each
            // Seek re-arms it.
            timeline.ShiftTime = 5;
            timeline.Seek(TimeSpan.FromSeconds(9));
            Assert.Empty(Due(timeline, 11));
            Assert.Equal(new[] { "a" }, Due(timeline, 15.5f));

            timeline.ShiftTime = -5;
            timeline.Seek(TimeSpan.FromSeconds(4));
            Assert.Equal(new[] { "a" }, Due(timeline, 5.5f));
        }

        [Fact]
        public void Hidden_comments_are_left_out_unless_forced_and_a_comment_added_twice_is_held_once()
        {
            var timeline = new DmTimeline();
            var hidden = Comment(1, "hidden");
            hidden.Ignored = true;
            var forced = Comment(1, "forced");
            forced.Ignored = true;
            forced.ForceDisplay = true;
            var sent = Comment(1, "sent");
            timeline.Add(new[] { hidden, forced, sent });
            timeline.Add(new[] { sent });

            // Ignored drops "hidden", ForceDisplay overrides Ignored for "forced", and "sent",
            // added twice, comes once. The messages are sorted because comments at the same time
            // have no set order.
            Assert.Equal(new[] { "forced", "sent" }, Due(timeline, 2).OrderBy(m => m));
        }
    }
}
