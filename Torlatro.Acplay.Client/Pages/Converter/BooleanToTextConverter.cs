/*
 * One-way binding converter from a bool to one of two fixed labels. True selects the first label;
 * false, null or any non-bool value selects the second.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torlatro.Acplay.Client.Pages.Converter
{
    internal class BooleanToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool) ? "图库" : (((bool)value) ? "关闭" : "图库");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back from text is not supported, so bindings using this converter must be
            // one-way.
            throw new NotSupportedException();
        }
    }
}
