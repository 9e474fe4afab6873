using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torlatro.DmEngine
{
    /// <summary>
    /// The comment engine's clock and its comments in time order: it runs between Begin and Pause, is re-synced
    /// to the video through CurrentTime and Seek, and hands out each comment once as the clock passes its time
    /// plus ShiftTime. Thread-safe.
    /// </summary>
    public class DmTimeline
    {
        private readonly object m_lock = new object();
        private readonly List<VisualDmItem> m_items = new List<VisualDmItem>();
        private readonly HashSet<VisualDmItem> m_held = new HashSet<VisualDmItem>();
        private readonly Stopwatch m_watch = new Stopwatch();
        private float m_baseTime;
        private float m_shiftTime;
        // Comments up to this time (shift included) have been handed out.
        private float m_handedOutTo = float.NegativeInfinity;

        public float CurrentTime
        {
            get { lock (m_lock) return m_baseTime + (float)m_watch.Elapsed.TotalSeconds; }
            set
            {
                lock (m_lock)
                {
                    m_baseTime = value;
                    if (m_watch.IsRunning) m_watch.Restart(); else m_watch.Reset();
                }
            }
        }

        public float ShiftTime
        {
            get { lock (m_lock) return m_shiftTime; }
            set { lock (m_lock) m_shiftTime = value; }
        }

        public void Begin()
        {
            lock (m_lock) m_watch.Start();
        }

        public void Pause()
        {
            lock (m_lock)
            {
                m_baseTime += (float)m_watch.Elapsed.TotalSeconds;
                m_watch.Reset();
            }
        }

        /// <summary>
        /// Moves the clock; comments are handed out again from the new time on.
        /// </summary>
        public void Seek(TimeSpan time)
        {
            lock (m_lock)
            {
                CurrentTime = (float)time.TotalSeconds;
                m_handedOutTo = m_baseTime - 0.001f;
            }
        }

        /// <summary>
        /// Adds comments it does not hold yet; those whose time has already passed wait for a seek back.
        /// </summary>
        public void Add(IEnumerable<VisualDmItem> items)
        {
            lock (m_lock)
            {
                int count = m_items.Count;
                foreach (var item in items)
                    if (m_held.Add(item)) m_items.Add(item);
                if (m_items.Count > count) m_items.Sort((a, b) => a.Time.CompareTo(b.Time));
            }
        }

        public void Remove(IEnumerable<VisualDmItem> items)
        {
            lock (m_lock)
            {
                foreach (var item in items)
                    if (m_held.Remove(item)) m_items.Remove(item);
            }
        }

        public bool Contains(VisualDmItem item)
        {
            lock (m_lock) return m_held.Contains(item);
        }

        /// <summary>
        /// Drops every comment and sets the clock back to a stopped 0, for the next video.
        /// </summary>
        public void Clear()
        {
            lock (m_lock)
            {
                m_items.Clear();
                m_held.Clear();
                m_watch.Reset();
                m_baseTime = 0;
                m_handedOutTo = float.NegativeInfinity;
            }
        }

        /// <summary>
        /// The comments whose time plus ShiftTime the clock has passed since the last call, in time order,
        /// leaving out the hidden ones.
        /// </summary>
        public List<VisualDmItem> TakeDue()
        {
            var due = new List<VisualDmItem>();
            lock (m_lock)
            {
                float now = CurrentTime;
                if (now <= m_handedOutTo) return due;
                int first = FirstAfter(m_handedOutTo - m_shiftTime);
                for (int i = first; i < m_items.Count && m_items[i].Time + m_shiftTime <= now; i++)
                    if (!m_items[i].Hidden) due.Add(m_items[i]);
                m_handedOutTo = now;
            }
            return due;
        }

        // The index of the first comment later than the given time.
        private int FirstAfter(float time)
        {
            int low = 0, high = m_items.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (m_items[middle].Time > time) high = middle; else low = middle + 1;
            }
            return low;
        }
    }
}
