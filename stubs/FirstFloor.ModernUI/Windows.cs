// Stand-in for Modern UI for WPF (not served here): the page and link-navigation contracts.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using FirstFloor.ModernUI.Windows.Navigation;

namespace FirstFloor.ModernUI.Windows
{
    /// <summary>
    /// A page shown by a ModernFrame, told when it is left and shown.
    /// </summary>
    public interface IContent
    {
        void OnFragmentNavigation(FragmentNavigationEventArgs e);
        void OnNavigatedFrom(NavigationEventArgs e);
        void OnNavigatedTo(NavigationEventArgs e);
        void OnNavigatingFrom(NavigatingCancelEventArgs e);
    }

    public interface ILinkNavigator
    {
        CommandDictionary Commands { get; set; }

        void Navigate(Uri uri, FrameworkElement source);
    }

    public class CommandDictionary : Dictionary<Uri, ICommand>
    {
    }
}
