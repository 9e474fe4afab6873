namespace Torlatro.Acplay.Client.Local
{
    /// <summary>
    /// Texts of the program's dialogs.
    /// </summary>
    public static class Str
    {
        public const string DialogTitleTips = "提示";
        public const string DialogMsgUpdateProvider = "已更新弹幕源插件 ";
        public const string DialogMsgUpdateNotice = " 个，重新启动后生效。";
    }
}
