using System;
using Torlatro.Configuration;

namespace Zensatec.Configuration
{
    [Serializable]
    public class CommentAppearanceSettings : ConfigurationBase
    {
        /// <summary>
        /// 0 to 100.
        /// </summary>
        public int Opacity = 100;
        /// <summary>
        /// Lines the screen is divided into, 1 to 30.
        /// </summary>
        public int LineCount = 10;
        /// <summary>
        /// Lines in use, 1 to LineCount; 0 or more than LineCount means LineCount.
        /// </summary>
        public int LineMaxCount = 10;
        public CommentEffect Effect = CommentEffect.Stroke;
        /// <summary>
        /// 0 to 500.
        /// </summary>
        public int MaxCommentCountInScreen = 200;
        /// <summary>
        /// Seconds a comment stays on screen, 1 to 20.
        /// </summary>
        public double Duration = 8;
        public string FontFamily = "Microsoft YaHei";
        public bool IsBoldFont;
        /// <summary>
        /// 0xRRGGBB of the comments this user sends.
        /// </summary>
        public int DefaultSendingColor = 0xFFFFFF;
    }

    public enum CommentEffect
    {
        Stroke
    }
}
