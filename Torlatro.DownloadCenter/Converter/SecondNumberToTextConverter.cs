using System;
using System.Globalization;
using System.Windows.Data;

namespace Torlatro.DownloadCenter.Converter
{
    /// <summary>
    /// 下载剩余时间 以文本形式显示
    /// </summary>
    public class SecondNumberToTextConverter : IValueConverter
    {
        /// <summary>
        /// 下载剩余时间转文本
        /// </summary>
        /// <param name="value">要绑定的时间数</param>
        /// <param name="targetType">没用</param>
        /// <param name="parameter">没用</param>
        /// <param name="culture">没用</param>
        /// <returns>转换后的文本</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a non-integer string throws. This value is in seconds.
            long number = long.Parse(value.ToString());
            // -1 means unknown. 86400 is one day, so exactly 86400 still formats as "1:00:00:00".
            if (number == -1 || number > 86400)
            {
                return "超过24小时";
            }
            // The "g" format drops the day part when it is zero. For example, 3725 gives
            // "1:02:05".
            return TimeSpan.FromSeconds(number).ToString("g");
        }

        /// <summary>
        /// 文本转剩余时间数，不支持此操作
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
