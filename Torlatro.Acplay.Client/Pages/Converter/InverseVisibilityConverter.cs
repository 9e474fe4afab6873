/*
 * One-way converter that inverts a Visibility. Visible becomes Collapsed, while Hidden and
 * Collapsed both become Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torlatro.Acplay.Client.Pages.Converter
{
    internal class InverseVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility? visibility = value as Visibility?;
            if (!visibility.HasValue)
            {
                // Null or a non-Visibility value hides the target rather than showing it.
                return Visibility.Collapsed;
            }
            return visibility.Value == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
