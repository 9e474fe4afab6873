/*
 * Binding converter that maps a bool to a FontWeight and back. Convert yields Bold only for true;
 * false, null and any non-bool value yield Normal.
 */
using FirstFloor.ModernUI.Windows.Media;
using System;
using System.Windows;

namespace Torlatro.Acplay.Client.Pages.Converter
{
    public class BooleanToFontBoldConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value already fails the `is bool` test, so both cases fall back to Normal
            // instead of throwing on the cast.
            if (value == null || !(value is bool)) return FontWeights.Normal;
            bool isBold = (bool)value;
            if (isBold == true) return FontWeights.Bold;
            else return FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is FontWeight)) return false;
            var fontWeight = (FontWeight)value;
            // Any weight other than Normal counts as true. For example, SemiBold converts back to
            // true, and a later Convert then yields Bold.
            if (fontWeight != FontWeights.Normal)
            {
                return true;
            }
            else return false;
        }
    }
}
