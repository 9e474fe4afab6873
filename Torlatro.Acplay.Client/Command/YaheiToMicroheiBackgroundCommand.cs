/*
 * Checks whether the configured comment font is installed and, if it is not, replaces it with a
 * fallback and saves the setting. Execute tries 微软雅黑 first and then SimSun, while CanExecute
 * returns true.
 */
namespace Torlatro.Acplay.Client.Command
{
    using Zensatec.ClientModel;
    using static Zensatec.Configuration.GlobalConfig;
    using System.Threading.Tasks;
    using System.Windows.Media;

    /// <summary>
    /// 当系统中没有当前设置的弹幕字体时，将弹幕字体换成可用的字体
    /// </summary>
    public class YaheiToMicroheiBackgroundCommand : IBackgroundCommand
    {
        /// <summary>
        /// 执行指令
        /// </summary>
        /// <param name="parameter">指令参数</param>
        /// <returns>异步Task</returns>
        public async Task Execute(object parameter)
        {
            var YaheiFamily = new FontFamily(CommentAppearance.Config.FontFamily);
            // If the configured family is installed, nothing is changed or saved.
            if (!Fonts.SystemFontFamilies.Contains(YaheiFamily))
            {
                var MicroheiFamily = new FontFamily(@"微软雅黑");
                if (Fonts.SystemFontFamilies.Contains(MicroheiFamily))
                {
                    CommentAppearance.Config.FontFamily = @"微软雅黑";
                }
                else
                {
                    // SimSun is the last fallback and is set without checking that it is
                    // installed.
                    CommentAppearance.Config.FontFamily = @"SimSun";
                }
                // Saves the new font setting; reached only when the configured family was not
                // installed.
                CommentAppearance.Save();
            }
        }

        /// <summary>
        /// 检查指令是否可用
        /// </summary>
        /// <param name="parameter">指令参数</param>
        /// <returns>指令是否可用</returns>
        public async Task<bool> CanExecute(object parameter)
        {
            return true;
        }
    }
}
