namespace Torlatro.Acplay.Client.Properties
{
    /// <summary>
    /// Texts of the home page; each is its member's name.
    /// </summary>
    public static class Res
    {
        public const string 计算机未保存登录信息 = nameof(计算机未保存登录信息);
        public const string 登录超时点击重新登录 = nameof(登录超时点击重新登录);
        public const string 已登录到弹弹play网络服务器 = nameof(已登录到弹弹play网络服务器);
        public const string 已自动重连弹弹play网络服务器 = nameof(已自动重连弹弹play网络服务器);
        public const string 无法打开浏览器以进行下载 = nameof(无法打开浏览器以进行下载);
        public const string 请手动到弹弹play官网查看更新 = nameof(请手动到弹弹play官网查看更新);
        public const string SendingCommand = nameof(SendingCommand);
    }
}
