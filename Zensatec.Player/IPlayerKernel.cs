/*
 * Declares the contract of a player kernel, its status and kernel choices, the initialization
 * parameters and the event argument classes, and PlayerGenerator, which builds a kernel from a
 * choice. Callers drive a kernel through its methods and learn of changes through its five events,
 * each argument class carrying one new value.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Zensatec.Player
{
    /// <summary>
    /// A media player kernel: opens a file or stream, plays it and reports its state, time and position.
    /// Times are in milliseconds, Position is the fraction 0..1 of the length.
    /// </summary>
    public interface IPlayerKernel
    {
        MediaStatus Status { get; }
        float Position { get; set; }
        long VideoDuration { get; }
        int Volume { get; set; }
        bool Seekable { get; }
        bool Pausable { get; }
        float PlaybackRate { get; set; }
        double SubtitleDelay { get; set; }
        int SubtitleIndex { get; set; }
        /// <summary>
        /// Fully qualified because System.Windows, imported above, has its own Size; this one is
        /// the System.Drawing pixel size.
        /// </summary>
        System.Drawing.Size VideoSize { get; }
        KernelInitializeParameter InitializeParameter { get; }

        void Initialize();
        void LoadMediaFile(string filePath);
        void LoadNetworkStream(Uri uri);
        void LoadSubtitle(string filePath);
        void Play();
        void Pause();
        void Stop();
        List<TrackInfo> GetSubtitleList();
        void SwitchAudioTrack();
        void SwitchGraphicOptimize(bool enabled);
        void SetAspectRatio(double ratio);
        FrameworkElement GetUiElement();

        event EventHandler<MediaPlayerPositionChangedEventArgs> PlayerPositionChanged;
        event EventHandler<MediaPlayerTimeChangedEventArgs> TimeChanged;
        event EventHandler MediaEnded;
        event EventHandler<MediaDurationChangedEventArgs> DurationChanged;
        event EventHandler<MediaStateChangedEventArgs> StateChanged;
    }

    /// <summary>
    /// The states a kernel reports through Status and the StateChanged event.
    /// </summary>
    public enum MediaStatus
    {
        Stopped,
        Ready,
        Opening,
        Opened,
        Buffering,
        Playing,
        Paused,
        Ended,
        UserClosing,
        Error,
        HasError,
        CodecNotFound,
        NoMediaFound
    }

    /// <summary>
    /// The choices PlayerGenerator turns into kernels.
    /// </summary>
    public enum PlayerKernel
    {
        VlcPlayer,
        FfmpegPlayer,
        LightweightStreamPlayer,
        StandardStreamPlayer
    }

    /// <summary>Set before Initialize().</summary>
    public class KernelInitializeParameter
    {
        public int maxSurfaceWidth;
        public int maxSurfaceHeight;
        public bool EnableHardwareAcceleration;
        public bool EnableSubtitleAutoDetection;
        public int SubtitleAutoDetectLevel;
    }

    public class TrackInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            // Unnamed tracks show their number: Id 2 with a null or empty Name lists as "2".
            return string.IsNullOrEmpty(Name) ? Id.ToString() : Name;
        }
    }

    public class MediaStateChangedEventArgs : EventArgs
    {
        public MediaStatus NewStatus { get; set; }
    }

    public class MediaDurationChangedEventArgs : EventArgs
    {
        public long NewDuration { get; set; }
    }

    public class MediaPlayerTimeChangedEventArgs : EventArgs
    {
        public long NewTime { get; set; }
    }

    public class MediaPlayerPositionChangedEventArgs : EventArgs
    {
        public float NewPosition { get; set; }
    }

    public static class PlayerGenerator
    {
        /// <summary>A new kernel for every call: the player subscribes to each one once.</summary>
        public static IPlayerKernel GetPlayerKernel(PlayerKernel kernel)
        {
            // Only VlcPlayer gets the VLC kernel; FfmpegPlayer, both stream values and any
            // undefined number cast to PlayerKernel fall to the default.
            switch (kernel)
            {
                case PlayerKernel.VlcPlayer:
                    return new VlcPlayerKernel();
                default:
                    // The stream players are FFmpeg-based.
                    return new FfmpegPlayerKernel();
            }
        }
    }
}
