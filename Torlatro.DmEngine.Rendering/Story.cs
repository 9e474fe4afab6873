/*
 * Pairs a DmTimeline, which owns the clock and the comments, with a list of the TextBlocks now on
 * the canvas. Callers change the timeline or set volatile flags. A 30 ms timer made by SetCanvas
 * runs Tick, which clears the screen when asked, moves or drops the shown comments, and places the
 * comments the timeline hands out. SetCanvas must come first, since the timer only exists after
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Zensatec.Configuration;

namespace Torlatro.DmEngine
{
    /// <summary>
    /// Shows the comments of a DmTimeline on a canvas: scrolling ones cross it in the configured duration, top
    /// and bottom ones stand centred, each in a lane of its own, in the look of the CommentAppearance settings.
    /// Calls may come from any thread; the canvas is only touched on its dispatcher, by a timer.
    /// </summary>
    public class Story : IStory
    {
        /// <summary>
        /// One comment on the canvas: its text, the clock time it entered at (comment time plus
        /// shift), its measured width, its lane, and whether it stands still (top, bottom or ad)
        /// instead of scrolling.
        /// </summary>
        private class Shown
        {
            public VisualDmItem Item;
            public TextBlock Text;
            public float Start;
            public double Width;
            public int Lane;
            public bool Fixed;
        }

        private readonly DmTimeline m_timeline = new DmTimeline();
        private readonly List<Shown> m_shown = new List<Shown>();
        private Canvas m_canvas;
        private DispatcherTimer m_timer;
        /// <summary>
        /// Settings used for new comments, reloaded only in Tick after RefreshTextEffect, so
        /// comments already shown keep their look.
        /// </summary>
        private CommentAppearanceSettings m_settings = GlobalConfig.CommentAppearance.Config;
        /// <summary>
        /// Set from any thread and consumed by the next Tick on the dispatcher; volatile so the
        /// dispatcher thread sees the write.
        /// </summary>
        private volatile bool m_clearScreen;
        private volatile bool m_restyle;
        private double m_width;
        private double m_height;

        public float CurrentTime
        {
            get { return m_timeline.CurrentTime; }
            set { m_timeline.CurrentTime = value; }
        }

        public float ShiftTime
        {
            get { return m_timeline.ShiftTime; }
            set { m_timeline.ShiftTime = value; }
        }

        public void SetCanvas(Canvas canvas)
        {
            m_timer?.Stop();
            m_shown.Clear();
            m_canvas = canvas;
            m_timer = new DispatcherTimer(TimeSpan.FromMilliseconds(30), DispatcherPriority.Render, (s, e) => Tick(), canvas.Dispatcher);
        }

        public void Begin()
        {
            m_timeline.Begin();
        }

        public void Pause()
        {
            m_timeline.Pause();
        }

        public void Clean()
        {
            // The TextBlocks are not removed here but on the next Tick, because the canvas may
            // only be touched on its dispatcher.
            m_timeline.Clear();
            m_clearScreen = true;
        }

        public void AddItems(IEnumerable<VisualDmItem> items)
        {
            m_timeline.Add(items);
        }

        public void RemoveItems(IEnumerable<VisualDmItem> items)
        {
            m_timeline.Remove(items);
        }

        public VisualDmItem AddComment(DmItem item)
        {
            var visualItem = new VisualDmItem(item);
            m_timeline.Add(new[] { visualItem });
            return visualItem;
        }

        public void Seek(TimeSpan time)
        {
            // The flag makes the next Tick drop everything shown, so comments from the old
            // position do not linger.
            m_timeline.Seek(time);
            m_clearScreen = true;
        }

        public void Resize(double width, double height)
        {
            m_width = width;
            m_height = height;
        }

        public void RefreshTextEffect()
        {
            m_restyle = true;
        }

        private void Tick()
        {
            double width = m_width > 0 ? m_width : m_canvas.ActualWidth;
            double height = m_height > 0 ? m_height : m_canvas.ActualHeight;
            if (width <= 0 || height <= 0) return;
            if (m_clearScreen)
            {
                m_clearScreen = false;
                m_shown.ForEach(s => m_canvas.Children.Remove(s.Text));
                m_shown.Clear();
            }
            if (m_restyle)
            {
                m_restyle = false;
                m_settings = GlobalConfig.CommentAppearance.Config;
            }
            var settings = m_settings;
            // LineCount, clamped to 1..30, splits the height into equal lanes, and LineMaxCount
            // limits how many are used. For example, LineCount 12 and LineMaxCount 8 on a
            // 480-pixel canvas give laneHeight 40 and 8 lanes, while LineMaxCount 0 uses all 12.
            int lineCount = Math.Max(1, Math.Min(30, settings.LineCount));
            int lanes = settings.LineMaxCount <= 0 || settings.LineMaxCount > lineCount ? lineCount : settings.LineMaxCount;
            double laneHeight = height / lineCount;
            double duration = Math.Max(1, settings.Duration);
            float now = m_timeline.CurrentTime;

            // Walks backwards so RemoveAt skips nothing. A comment is dropped after a full
            // duration on screen, when a jump back puts its start more than 0.5 s ahead, or when
            // it has left the timeline.
            for (int i = m_shown.Count - 1; i >= 0; i--)
            {
                var shown = m_shown[i];
                double age = now - shown.Start;
                if (age > duration || age < -0.5 || !m_timeline.Contains(shown.Item))
                {
                    m_canvas.Children.Remove(shown.Text);
                    m_shown.RemoveAt(i);
                    continue;
                }
                shown.Text.Visibility = shown.Item.Hidden ? Visibility.Collapsed : Visibility.Visible;
                if (!shown.Fixed)
                    Canvas.SetLeft(shown.Text, LeftOf(age, shown.Width, width, duration));
            }

            float shift = m_timeline.ShiftTime;
            // Each comment arrives once, in time order. A comment that started more than a
            // duration ago is skipped. At MaxCommentCountInScreen, only ForceDisplay comments are
            // still placed.
            foreach (var item in m_timeline.TakeDue())
            {
                float start = item.Time + shift;
                if (now - start > duration) continue;
                if (m_shown.Count >= settings.MaxCommentCountInScreen && !item.ForceDisplay) continue;
                Place(item, start, now, width, height, laneHeight, lanes, duration, settings);
            }
        }

        /// <summary>
        /// Measures the text at its natural width, then finds a lane. With no free lane, a normal
        /// comment is dropped, while a ForceDisplay comment goes into lane 0 even if it overlaps.
        /// Fixed comments are centred; bottom lanes count up from the bottom edge.
        /// </summary>
        private void Place(VisualDmItem item, float start, float now, double width, double height, double laneHeight,
            int lanes, double duration, CommentAppearanceSettings settings)
        {
            var text = NewText(item, laneHeight, settings);
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var shown = new Shown { Item = item, Text = text, Start = start, Width = text.DesiredSize.Width };
            bool bottom = item.Mode == TextMode.Bottom || item.Mode == TextMode.Ad;
            shown.Fixed = bottom || item.Mode == TextMode.Top;
            shown.Lane = FreeLane(shown, bottom, now, lanes, width, duration);
            if (shown.Lane < 0)
            {
                if (!item.ForceDisplay) return;
                shown.Lane = 0;
            }
            Canvas.SetTop(text, bottom ? height - (shown.Lane + 1) * laneHeight : shown.Lane * laneHeight);
            Canvas.SetLeft(text, shown.Fixed ? (width - shown.Width) / 2 : LeftOf(now - start, shown.Width, width, duration));
            m_canvas.Children.Add(text);
            m_shown.Add(shown);
        }

        /// <summary>
        /// The first lane where the comment overlaps none shown: a fixed one needs a lane with no fixed comment
        /// on its side; a scrolling one needs the last comment of the lane to have come in whole and to leave
        /// the canvas before the new one, which may move faster, catches it up.
        /// </summary>
        private int FreeLane(Shown shown, bool bottom, float now, int lanes, double width, double duration)
        {
            for (int lane = 0; lane < lanes; lane++)
            {
                bool free = true;
                foreach (var other in m_shown)
                {
                    if (other.Lane != lane || other.Fixed != shown.Fixed) continue;
                    if (shown.Fixed)
                    {
                        bool otherBottom = other.Item.Mode == TextMode.Bottom || other.Item.Mode == TextMode.Ad;
                        if (otherBottom == bottom) free = false;
                    }
                    else
                    {
                        // Example with width 1000 and duration 10: another comment 200 wide at age
                        // 2 spans 760 to 960 and moves at 120 px/s, so it leaves in 8 s. A new
                        // comment 500 wide moves at 150 px/s and reaches the left edge in 6.67 s,
                        // so the lane is taken.
                        double otherRight = LeftOf(now - other.Start, other.Width, width, duration) + other.Width;
                        double otherLeaves = otherRight / ((width + other.Width) / duration);
                        double newArrives = width / ((width + shown.Width) / duration);
                        if (otherRight > width || otherLeaves > newArrives) free = false;
                    }
                    if (!free) break;
                }
                if (free) return lane;
            }
            return -1;
        }

        /// <summary>
        /// At age 0 the text sits just off the right edge; at age = duration it has moved width
        /// plus its own width and sits just off the left edge. Example: width 1000, text 200,
        /// duration 10, age 5 gives 1000 − 0.5 × 1200 = 400.
        /// </summary>
        private static double LeftOf(double age, double textWidth, double width, double duration)
        {
            return width - age / duration * (width + textWidth);
        }

        private static TextBlock NewText(VisualDmItem item, double laneHeight, CommentAppearanceSettings settings)
        {
            int color = item.Item.Color;
            // A size of 0 or less counts as 25, which gives 80% of the lane height. The result is
            // capped at the lane height: laneHeight 40 with size 36 gives 46.08, which is cut to
            // 40.
            int size = item.Item.Size > 0 ? item.Item.Size : 25;
            var text = new TextBlock
            {
                Text = item.Message,
                FontFamily = new FontFamily(string.IsNullOrEmpty(settings.FontFamily) ? "Microsoft YaHei" : settings.FontFamily),
                FontWeight = settings.IsBoldFont ? FontWeights.Bold : FontWeights.Normal,
                FontSize = Math.Max(1, Math.Min(laneHeight, laneHeight * 0.8 * size / 25)),
                Foreground = new SolidColorBrush(Color.FromRgb((byte)(color >> 16), (byte)(color >> 8), (byte)color)),
                Opacity = Math.Max(0, Math.Min(100, settings.Opacity)) / 100.0,
                Visibility = item.Hidden ? Visibility.Collapsed : Visibility.Visible
            };
            if (settings.Effect == CommentEffect.Stroke)
                text.Effect = new DropShadowEffect { ShadowDepth = 0, BlurRadius = 3, Color = Colors.Black, Opacity = 1 };
            if (item.OnClick != null)
            {
                text.Cursor = Cursors.Hand;
                text.MouseLeftButtonDown += (s, e) =>
                {
                    item.OnClick();
                    e.Handled = true;
                };
            }
            return text;
        }
    }
}
