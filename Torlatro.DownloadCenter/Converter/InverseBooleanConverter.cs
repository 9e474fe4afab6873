/*
 * Negates a bool in both directions; any non-bool value, null included, becomes true, so Convert
 * and ConvertBack share one rule.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torlatro.DownloadCenter.Converter
{
    internal class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool) || !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool) || !(bool)value;
        }
    }
}
