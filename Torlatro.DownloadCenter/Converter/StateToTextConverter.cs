/*
 * Maps each DownloadState to a Chinese status label for display; only the display direction is
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Zensatec.Download;

namespace Torlatro.DownloadCenter.Converter
{
    internal class StateToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value makes this unboxing cast throw.
            var state = (DownloadState)value;
            switch (state)
            {
                case DownloadState.Stopped:
                    return "停止";
                case DownloadState.Paused:
                    return "暂停";
                case DownloadState.Downloading:
                    return "正在下载";
                case DownloadState.Seeding:
                    return "正在做种";
                case DownloadState.Hashing:
                    return "验证";
                case DownloadState.Stopping:
                    return "正在停止";
                case DownloadState.Error:
                    return "错误";
                case DownloadState.Fetch:
                    return "正在获取";
                // Any value outside the eight listed states, such as an undefined number cast to
                // the enum, throws instead of giving blank text.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws, so bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
