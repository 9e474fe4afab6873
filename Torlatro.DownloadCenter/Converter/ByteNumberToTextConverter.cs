using System;
using System.Globalization;
using System.Windows.Data;

namespace Torlatro.DownloadCenter.Converter
{
    /// <summary>
    /// 字节数以文本形式显示 如 1B 345KB 234MB
    /// </summary>
    public class ByteNumberToTextConverter : IValueConverter
    {
        /// <summary>
        /// 字节数转文本
        /// </summary>
        /// <param name="value">要绑定的字节数</param>
        /// <param name="targetType">没用</param>
        /// <param name="parameter">没用</param>
        /// <param name="culture">没用</param>
        /// <returns>转换后的文本</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Takes any value whose ToString parses as a number. Null throws, and parsing uses the
            // current culture.
            double number = double.Parse(value.ToString());
            // 1073741824 is 1024³. For example, 1610612736 gives "1.50GB". Each unit shows fewer
            // decimals than the one above it.
            if (number >= 1073741824d)
            {
                double result = number / 1024d / 1024d / 1024d;
                return result.ToString("N2") + "GB";
            }
            if (number >= 1048576d)
            {
                double result = number / 1024d / 1024d;
                return result.ToString("N1") + "MB";
            }
            if (number >= 1024d)
            {
                double result = number / 1024d;
                // N0 rounds, so 1023.6 KB prints as "1,024KB" even though it is below 1 MB.
                return result.ToString("N0") + "KB";
            }
            // Values below 1024, including negative ones, are shown as bytes.
            return number.ToString("N0") + "B";
        }

        /// <summary>
        /// 文本转字节数，不支持此操作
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
