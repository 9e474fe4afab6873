using System;
using System.Globalization;
using System.Windows.Data;

namespace Torlatro.DownloadCenter.Converter
{
    /// <summary>
    /// 将进度数值以 百分比 的形式显示
    /// </summary>
    internal class ProgressNumberToTextConverter : IValueConverter
    {
        /// <summary>
        /// 将进度数值以百分比的形式显示
        /// </summary>
        /// <param name="value">要绑定的进度数值（0到1之间）</param>
        /// <param name="targetType">没用</param>
        /// <param name="parameter">没用</param>
        /// <param name="culture">没用</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input is a fraction, so 0.5 becomes "50.0%". Null throws, and parsing follows the
            // current culture.
            double persent = double.Parse(value.ToString());
            // Clamping keeps out-of-range values between "0.0%" and "100.0%".
            if (persent>1)
            {
                persent = 1;
            }
            if (persent<0)
            {
                persent = 0;
            }
            return persent.ToString("P1");
        }

        /// <summary>
        /// 不支持此操作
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
