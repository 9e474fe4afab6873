/*
 * Fixed Chinese texts of the loading and private-channel windows, kept as constants with no logic;
 * several end in a colon or have spaces at their edges, so they read right only beside another
 * value.
 */
namespace Torlatro.Acplay.Client.Localization
{
    /// <summary>
    /// Texts of the loading and private-channel windows.
    /// </summary>
    public static class CtrlTexts
    {
        public const string StartLoadingWindowTitle = "正在加载：";
        public const string StartLoadingP2PWindowTitle = "正在连接直播频道";
        public const string ErrorOfVlc = "播放器无法打开此文件。";
        public const string ErrorDetail = "播放错误";
        public const string StartLoadingWindowTextProgressTimeOut = "加载超时。";
        public const string PleaseTryAgain = "请重试。";
        /// <summary>
        /// Ends in a colon, so it reads as a lead-in to the seconds of buffering left and needs the
        /// number right after it.
        /// </summary>
        public const string StartLoadingP2PWindowTextProgress = "正在缓冲，剩余秒数：";
        public const string PrivateChannelOutOfDate1 = "频道 ";
        public const string PrivateChannelOutOfDate2 = " 已过期。";
        public const string PrivateChannelOutOfDate3 = " 至 ";
        public const string PrivateChannelOutOfDate4 = "";
        public const string Hint = "提示";
        public const string P2PGetRoomInfoError = "获取频道信息失败";
    }
}
