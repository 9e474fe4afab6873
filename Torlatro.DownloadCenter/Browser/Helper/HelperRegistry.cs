/*
 * Attached property that lets any DependencyObject carry a WebBrowserHelper, so the helper can be
 * fetched again later, for example to call Disconnect; when never set it reads null.
 */
using System.Windows;

namespace Torlatro.DownloadCenter.Browser.Helper
{
    public class HelperRegistry
    {
        public static readonly DependencyProperty HelperInstanceProperty = DependencyProperty.RegisterAttached("HelperInstance", typeof (WebBrowserHelper), typeof (HelperRegistry), new FrameworkPropertyMetadata(null));

        public static WebBrowserHelper GetHelperInstance(DependencyObject d)
        {
            return (WebBrowserHelper) d.GetValue(HelperInstanceProperty);
        }

        public static void SetHelperInstance(DependencyObject d, WebBrowserHelper value)
        {
            d.SetValue(HelperInstanceProperty, value);
        }
    }
}
