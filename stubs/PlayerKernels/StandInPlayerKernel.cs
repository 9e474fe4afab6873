// Stand-in for the native media kernels (VLC, FFmpeg): opens a file or a stream, reports a length, a video size,
// a position that advances while playing and the status changes (Opened, then Playing), and decodes nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zensatec.Player
{
    public abstract class StandInPlayerKernel : IPlayerKernel
    {
        private const int TickMilliseconds = 250;
        // The length of a file is taken from its size at this nominal bit rate (bytes per second).
        private const long NominalBytesPerSecond = 250000;

        private readonly object m_lock = new object();
        private Timer m_timer;
        private long m_time;
        private string m_source;

        public MediaStatus Status { get; private set; } = MediaStatus.Stopped;
        public long VideoDuration { get; private set; }
        public int Volume { get; set; } = 100;
        public bool Seekable { get; private set; }
        public bool Pausable { get; private set; }
        public double SubtitleDelay { get; set; }
        public int SubtitleIndex { get; set; }
        public System.Drawing.Size VideoSize { get; private set; }
        public KernelInitializeParameter InitializeParameter { get; } = new KernelInitializeParameter();

        private float m_playbackRate = 1f;
        public float PlaybackRate
        {
            get { return m_playbackRate; }
            set { m_playbackRate = value > 0.1f ? value : 0.1f; }
        }

        public float Position
        {
            get { return VideoDuration > 0 ? (float)Interlocked.Read(ref m_time) / VideoDuration : 0f; }
            set
            {
                if (!Seekable) return;
                Interlocked.Exchange(ref m_time, (long)(Math.Max(0f, Math.Min(1f, value)) * VideoDuration));
                RaiseTime();
            }
        }

        public event EventHandler<MediaPlayerPositionChangedEventArgs> PlayerPositionChanged;
        public event EventHandler<MediaPlayerTimeChangedEventArgs> TimeChanged;
        public event EventHandler MediaEnded;
        public event EventHandler<MediaDurationChangedEventArgs> DurationChanged;
        public event EventHandler<MediaStateChangedEventArgs> StateChanged;

        public void Initialize()
        {
            SetStatus(MediaStatus.Stopped);
        }

        public void LoadMediaFile(string filePath)
        {
            StopTimer();
            if (!File.Exists(filePath))
            {
                SetStatus(MediaStatus.NoMediaFound);
                return;
            }
            Open(filePath, Math.Max(1000, new FileInfo(filePath).Length * 1000 / NominalBytesPerSecond), true);
        }

        public void LoadNetworkStream(Uri uri)
        {
            StopTimer();
            Open(uri.ToString(), 0, false);
        }

        private void Open(string source, long duration, bool seekable)
        {
            m_source = source;
            Interlocked.Exchange(ref m_time, 0);
            VideoDuration = duration;
            // The size is fixed at 1280 by 720 for every file and stream, where a native kernel
            // reports the size of the video it has opened.
            VideoSize = new System.Drawing.Size(1280, 720);
            Seekable = seekable;
            Pausable = true;
            SetStatus(MediaStatus.Opened);
            DurationChanged?.Invoke(this, new MediaDurationChangedEventArgs { NewDuration = duration });
        }

        /// <summary>
        /// The subtitle file is ignored, so GetSubtitleList stays empty and SubtitleIndex and
        /// SubtitleDelay are only stored, never applied.
        /// </summary>
        public void LoadSubtitle(string filePath)
        {
        }

        /// <summary>Switches to Playing a little later, on the timer, as a native kernel does once it has buffered.</summary>
        public void Play()
        {
            if (m_source == null) return;
            lock (m_lock)
            {
                if (Status == MediaStatus.Ended || Status == MediaStatus.Stopped)
                    Interlocked.Exchange(ref m_time, 0);
                if (m_timer == null)
                    m_timer = new Timer(Tick, null, 200, TickMilliseconds);
            }
        }

        private void Tick(object state)
        {
            lock (m_lock)
                if (m_timer == null) return;
            if (Status != MediaStatus.Playing)
            {
                SetStatus(MediaStatus.Playing);
                return;
            }
            long time = Interlocked.Add(ref m_time, (long)(TickMilliseconds * PlaybackRate));
            if (VideoDuration > 0 && time >= VideoDuration)
            {
                Interlocked.Exchange(ref m_time, VideoDuration);
                RaiseTime();
                StopTimer();
                SetStatus(MediaStatus.Ended);
                MediaEnded?.Invoke(this, EventArgs.Empty);
                return;
            }
            RaiseTime();
        }

        public void Pause()
        {
            StopTimer();
            if (m_source != null) SetStatus(MediaStatus.Paused);
        }

        public void Stop()
        {
            StopTimer();
            Interlocked.Exchange(ref m_time, 0);
            SetStatus(MediaStatus.Stopped);
        }

        public List<TrackInfo> GetSubtitleList()
        {
            return new List<TrackInfo>();
        }

        /// <summary>
        /// The audio track, graphic optimisation and aspect ratio calls change nothing here, and
        /// Volume is likewise only stored.
        /// </summary>
        public void SwitchAudioTrack()
        {
        }

        public void SwitchGraphicOptimize(bool enabled)
        {
        }

        public void SetAspectRatio(double ratio)
        {
        }

        /// <summary>A black surface naming the source: a new element each call, since the player re-hosts it.</summary>
        public FrameworkElement GetUiElement()
        {
            return new Border
            {
                Background = Brushes.Black,
                Child = new TextBlock
                {
                    Text = Path.GetFileName(m_source ?? string.Empty),
                    Foreground = Brushes.Gray,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
        }

        private void StopTimer()
        {
            lock (m_lock)
            {
                m_timer?.Dispose();
                m_timer = null;
            }
        }

        private void SetStatus(MediaStatus status)
        {
            Status = status;
            StateChanged?.Invoke(this, new MediaStateChangedEventArgs { NewStatus = status });
        }

        private void RaiseTime()
        {
            long time = Interlocked.Read(ref m_time);
            TimeChanged?.Invoke(this, new MediaPlayerTimeChangedEventArgs { NewTime = time });
            PlayerPositionChanged?.Invoke(this, new MediaPlayerPositionChangedEventArgs { NewPosition = Position });
        }
    }
}
