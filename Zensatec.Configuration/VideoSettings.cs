using System;
using Torlatro.Configuration;

namespace Zensatec.Configuration
{
    [Serializable]
    public class VideoSettings : ConfigurationBase
    {
        public int Volume = 100;
        public bool EnableGraphicOptimize;
        public bool EnableHardwareAcceleration;
        public bool EnableSafeMode;
        public bool EnableSubtitleAutoDetection = true;
        /// <summary>
        /// 0 (fastest) to 4 (most accurate, recommended).
        /// </summary>
        public int SubtitleAutoDetectLevel = 4;
        /// <summary>
        /// The VLC kernel when set, else the FFmpeg kernel.
        /// </summary>
        public bool UseVlcKernel;
        public bool UseWmpKernel;
    }
}
