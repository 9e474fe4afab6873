// Stand-in for Modern UI for WPF (not served here): link navigation and the navigation event arguments.
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Media;

namespace FirstFloor.ModernUI.Windows.Navigation
{
    /// <summary>
    /// Runs the command kept for a link, opens web links in the browser, and shows any other link in the
    /// nearest ModernFrame.
    /// </summary>
    public class DefaultLinkNavigator : ILinkNavigator
    {
        public DefaultLinkNavigator()
        {
            Commands = new CommandDictionary();
        }

        public CommandDictionary Commands { get; set; }

        public void Navigate(Uri uri, FrameworkElement source)
        {
            ICommand command;
            if (Commands.TryGetValue(uri, out command))
            {
                command.Execute(null);
            }
            else if (uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
            else
            {
                NavigationCommands.GoToPage.Execute(uri, NavigationHelper.FindFrame(null, source));
            }
        }
    }

    public static class NavigationHelper
    {
        /// <summary>
        /// The nearest ModernFrame around the element, or the nearest one of that name.
        /// </summary>
        public static ModernFrame FindFrame(string name, FrameworkElement context)
        {
            foreach (DependencyObject ancestor in VisualTreeHelperEx.GetAncestors(context))
            {
                ModernFrame frame = ancestor as ModernFrame;
                if (frame != null && (name == null || frame.Name == name))
                {
                    return frame;
                }
            }

            return null;
        }
    }

    public class FragmentNavigationEventArgs : EventArgs
    {
    }

    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigatingCancelEventArgs : EventArgs
    {
    }
}
