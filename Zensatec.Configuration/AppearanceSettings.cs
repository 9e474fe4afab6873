using System;
using Torlatro.Configuration;

namespace Zensatec.Configuration
{
    [Serializable]
    public class AppearanceSettings : ConfigurationBase
    {
        /// <summary>
        /// The accent colour.
        /// </summary>
        public byte ColorR = 0x1b;
        public byte ColorG = 0xa1;
        public byte ColorB = 0xe2;
        /// <summary>
        /// A Modern UI FontSize value.
        /// </summary>
        public int FontSize;
        /// <summary>
        /// 0 hides the preview bar.
        /// </summary>
        public double PreviewBarHeight = 1.5;
        /// <summary>
        /// A bare file name under Resources\Background; empty for the default background.
        /// </summary>
        public string BackgroundImageFile = "";
    }
}
