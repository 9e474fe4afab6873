/*
 * Constant Chinese texts, with a few English words, for each step of loading a media file and its
 * comments: start and end markers, progress lines and exception labels. No member holds logic;
 * each value is used as it stands or joined to other text.
 */
namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// Texts the loading of a file logs and shows.
    /// </summary>
    public static class Resource
    {
        /// <summary>
        /// This and JieShuLoadMediaFile form a pair of start and end markers around LoadMediaFile.
        /// </summary>
        public const string BuRongLoadLoadMediaFile = "开始 LoadMediaFile";
        public const string JieShuLoadMediaFile = "结束 LoadMediaFile";
        public const string ZhengZaiQingChuHuanChong = "正在清除缓冲...";
        public const string BuShiHuanChongWenJianQingKongHuanChong = "不是缓冲文件，清空缓冲";
        public const string ZhengZaiJiaZaiPiPeiXinXi = "正在加载匹配信息...";
        public const string ZhengZaiJiaZaiDanmu = "正在加载弹幕...";
        /// <summary>
        /// Ends in a colon and a space, as do the other count lines here, so a number added after
        /// it reads as the count.
        /// </summary>
        public const string ZhengZaiJiaZaiBenDiDanmu = "正在加载本地弹幕，弹幕数量: ";
        public const string ZhengZaiJiaZaiDiSanFang = "正在加载第三方弹幕...";
        public const string ZhengZaiJiaZaiWanDanmuJiYouDanmuShuLiang = "加载完弹幕，已有弹幕数量: ";
        public const string ZhengZaiGuoLvBenDiDanmu = "正在过滤本地弹幕";
        public const string ZhengZaiJiaZaiShiPin = "正在加载视频";
        public const string JiaZaiChuXianYiChang = "加载出现异常: ";
        public const string LoadMediaFileException = "LoadMediaFile 异常";
        public const string NetworkStreamKeyword = "NetworkStream";
        public const string JiaZaiUrlByCommentProviderYiChang = "通过弹幕源加载弹幕文件异常";
        public const string CiShiXiuBuanJiaZaiDiSanFangDanmu = "弹幕数不足，尝试加载第三方弹幕";
        public const string JiaZaiThirdPartyAddress = "加载第三方地址异常";
        public const string JiaZaiDanmuYiChang = "加载弹幕异常";
        public const string LoadVideo = "加载视频，使用VLC内核: ";
        public const string ChangShiJiaZaiTongMuLuDanmu = "尝试加载同目录弹幕";
        public const string JiaZaiBenDiDanmuWenJian = "加载本地弹幕文件: ";
        public const string JiaZaiShiFaiDiao = "加载同目录弹幕失败";
        public const string DirectLoadCache = "直接加载缓存弹幕";
        public const string LoadFromAcplayServer = "从服务器加载弹幕";
        public const string JiaZaiCommentsYiChangYiLaiCache = "加载弹幕异常，使用缓存";
        public const string HuoDeDaoMatchResultCount = "获得的匹配结果数: ";
        public const string GetMatchesException = "获取匹配异常";
        public const string DidNotGetMatch = "没有获得匹配";
        /// <summary>
        /// A composite format string with three placeholders, {0} to {2}: it must go through
        /// string.Format with at least three arguments, or formatting throws a FormatException; for
        /// example 1, A, B gives 获得匹配: 1 A B.
        /// </summary>
        public const string GetMatch = "获得匹配: {0} {1} {2}";
        public const string SelectListWindow = "获取相关弹幕";
        public const string CountOfRelatedItem = "相关弹幕源数: ";
        public const string DanmakuFromThirdPartyCount = "第三方弹幕数: ";
        public const string JiaZaiRelateChanDan = "加载相关弹幕异常";
        public const string CiYongHuanChongLaiGetDanmaku = "获取弹幕: ";
        public const string JiaZaiCommentCiShiAndUseCacheYiChang = "获取弹幕异常";
    }
}
