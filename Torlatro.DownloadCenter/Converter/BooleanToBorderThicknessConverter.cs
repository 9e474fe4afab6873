using System;
using System.Globalization;
using System.Windows.Data;

namespace Torlatro.DownloadCenter.Converter
{
    /// <summary>
    /// Converts a boolean value to a border thickness. When true, the border thickness is 1; otherwise, 0.
    /// </summary>
    internal class BooleanToBorderThicknessConverter : IValueConverter
    {
        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-bool or null input counts as false, so the thickness is 0.
            bool isSelected = value is bool && (bool)value;
            // A boxed int is returned, not a Thickness. The binding target must accept that value.
            return isSelected ? 1 : 0;
        }

        /// <summary>
        /// 反转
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
            // Any non-int value, including a Thickness or a double, reads as 0 and therefore
            // false.
            int thickness = value as int? ?? 0;
            return thickness != 0;
        }
    }
}
