// Stand-in for Modern UI for WPF (not served here): its controls, each a plain WPF control; the window and dialog
// layouts are in Themes/Generic.xaml.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Navigation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// A window with title links, menu link groups, a background and a frame showing ContentSource; a clicked
    /// link runs its Command, or else is shown in the frame.
    /// </summary>
    public class ModernWindow : Window
    {
        public static readonly DependencyProperty BackgroundContentProperty = DependencyProperty.Register("BackgroundContent", typeof(object), typeof(ModernWindow));
        public static readonly DependencyProperty ContentSourceProperty = DependencyProperty.Register("ContentSource", typeof(Uri), typeof(ModernWindow));
        public static readonly DependencyProperty TitleLinksProperty = DependencyProperty.Register("TitleLinks", typeof(LinkCollection), typeof(ModernWindow));
        public static readonly DependencyProperty MenuLinkGroupsProperty = DependencyProperty.Register("MenuLinkGroups", typeof(LinkGroupCollection), typeof(ModernWindow));

        static ModernWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernWindow), new FrameworkPropertyMetadata(typeof(ModernWindow)));
        }

        public ModernWindow()
        {
            TitleLinks = new LinkCollection();
            MenuLinkGroups = new LinkGroupCollection();
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnLinkClick));
        }

        public object BackgroundContent
        {
            get { return GetValue(BackgroundContentProperty); }
            set { SetValue(BackgroundContentProperty, value); }
        }

        public Uri ContentSource
        {
            get { return (Uri)GetValue(ContentSourceProperty); }
            set { SetValue(ContentSourceProperty, value); }
        }

        public LinkCollection TitleLinks
        {
            get { return (LinkCollection)GetValue(TitleLinksProperty); }
            set { SetValue(TitleLinksProperty, value); }
        }

        public LinkGroupCollection MenuLinkGroups
        {
            get { return (LinkGroupCollection)GetValue(MenuLinkGroupsProperty); }
            set { SetValue(MenuLinkGroupsProperty, value); }
        }

        void OnLinkClick(object sender, RoutedEventArgs e)
        {
            // The link buttons of the layout carry their Link in Tag.
            Link link = (e.OriginalSource as FrameworkElement)?.Tag as Link;
            if (link == null)
            {
                return;
            }

            if (link.Command != null)
            {
                link.Command.Execute(null);
            }
            else
            {
                ContentSource = link.Source;
            }
        }
    }

    /// <summary>
    /// A dialog: its content above a row of Buttons (OkButton alone at first, which closes it with true).
    /// </summary>
    public class ModernDialog : ModernWindow
    {
        public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register("Buttons", typeof(IEnumerable<Button>), typeof(ModernDialog));

        static ModernDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernDialog), new FrameworkPropertyMetadata(typeof(ModernDialog)));
        }

        public ModernDialog()
        {
            OkButton = new Button { Content = "确定", IsDefault = true, MinWidth = 80, Margin = new Thickness(4, 0, 0, 0) };
            OkButton.Click += (sender, e) => DialogResult = true;
            Buttons = new[] { OkButton };
        }

        public Button OkButton { get; private set; }

        public IEnumerable<Button> Buttons
        {
            get { return (IEnumerable<Button>)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        /// <summary>
        /// Shows the text and waits for a choice: true for OK or Yes, false for No, or for Cancel where there is
        /// no No, and null for Cancel beside No or for closing without a choice.
        /// </summary>
        public static bool? ShowMessage(string text, string title, MessageBoxButton button)
        {
            // Returns bool? here, unlike Modern UI, whose ShowMessage returns a MessageBoxResult
            // and also takes an owner window.
            ModernDialog dialog = new ModernDialog { Title = title, Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 } };
            bool? result = null;
            Func<string, bool?, Button> choice = (content, value) =>
            {
                Button choiceButton = new Button { Content = content, MinWidth = 80, Margin = new Thickness(4, 0, 0, 0) };
                choiceButton.Click += (sender, e) => { result = value; dialog.Close(); };
                return choiceButton;
            };
            switch (button)
            {
                case MessageBoxButton.OK:
                    dialog.Buttons = new[] { choice("确定", true) };
                    break;
                case MessageBoxButton.OKCancel:
                    dialog.Buttons = new[] { choice("确定", true), choice("取消", false) };
                    break;
                case MessageBoxButton.YesNo:
                    dialog.Buttons = new[] { choice("是", true), choice("否", false) };
                    break;
                case MessageBoxButton.YesNoCancel:
                    dialog.Buttons = new[] { choice("是", true), choice("否", false), choice("取消", null) };
                    break;
            }

            dialog.ShowDialogEx();
            return result;
        }
    }

    /// <summary>
    /// Shows the page at Source (loaded once, then kept), tells IContent pages when they are left and shown,
    /// and handles the GoToPage (parameter: a Uri or its text) and BrowseBack commands.
    /// </summary>
    public class ModernFrame : ContentControl
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(ModernFrame),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ModernFrame)d).Navigate((Uri)e.OldValue, (Uri)e.NewValue)));

        readonly Dictionary<Uri, object> m_pages = new Dictionary<Uri, object>();
        readonly Stack<Uri> m_history = new Stack<Uri>();
        bool m_goingBack;

        public ModernFrame()
        {
            CommandBindings.Add(new CommandBinding(NavigationCommands.GoToPage,
                (sender, e) => Source = e.Parameter as Uri ?? new Uri((string)e.Parameter, UriKind.RelativeOrAbsolute),
                (sender, e) => e.CanExecute = e.Parameter != null));
            CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, (sender, e) =>
            {
                m_goingBack = true;
                try
                {
                    Source = m_history.Pop();
                }
                finally
                {
                    m_goingBack = false;
                }
            }, (sender, e) => e.CanExecute = m_history.Count > 0));
        }

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        void Navigate(Uri oldSource, Uri newSource)
        {
            IContent left = Content as IContent;
            if (left != null)
            {
                // A Cancel set by the page is ignored in this stub and the page is left anyway,
                // unlike Modern UI's ModernFrame, which stops the navigation.
                left.OnNavigatingFrom(new NavigatingCancelEventArgs());
                left.OnNavigatedFrom(new NavigationEventArgs());
            }

            if (oldSource != null && !m_goingBack)
            {
                m_history.Push(oldSource);
            }

            if (newSource == null)
            {
                Content = null;
                return;
            }

            object content;
            if (!m_pages.TryGetValue(newSource, out content))
            {
                // Every page is kept for good in this stub; in Modern UI, KeepContentAlive decides
                // whether content is kept.
                m_pages[newSource] = content = Application.LoadComponent(newSource);
            }

            Content = content;
            IContent shown = content as IContent;
            if (shown != null)
            {
                shown.OnNavigatedTo(new NavigationEventArgs());
            }
        }
    }

    /// <summary>
    /// A plain Button in this stub, unlike Modern UI's ModernButton, which adds an icon drawn from
    /// geometry data.
    /// </summary>
    public class ModernButton : Button
    {
    }

    /// <summary>
    /// A busy indicator: an indeterminate progress bar while IsActive.
    /// </summary>
    public class ProgressRing : ProgressBar
    {
        public ProgressRing()
        {
            IsIndeterminate = true;
        }

        public bool IsActive
        {
            get { return IsIndeterminate; }
            set { IsIndeterminate = value; }
        }
    }

    /// <summary>
    /// Text whose [url=target]text[/url] parts are links, followed through LinkNavigator (a DefaultLinkNavigator when unset).
    /// </summary>
    public class BBCodeBlock : TextBlock
    {
        public static readonly DependencyProperty BBCodeProperty = DependencyProperty.Register("BBCode", typeof(string), typeof(BBCodeBlock),
            new PropertyMetadata(null, (d, e) => ((BBCodeBlock)d).Parse((string)e.NewValue)));
        public static readonly DependencyProperty LinkNavigatorProperty = DependencyProperty.Register("LinkNavigator", typeof(ILinkNavigator), typeof(BBCodeBlock));

        static readonly Regex m_url = new Regex(@"\[url=([^\]]+)\](.*?)\[/url\]", RegexOptions.IgnoreCase);

        public string BBCode
        {
            get { return (string)GetValue(BBCodeProperty); }
            set { SetValue(BBCodeProperty, value); }
        }

        public ILinkNavigator LinkNavigator
        {
            get { return (ILinkNavigator)GetValue(LinkNavigatorProperty); }
            set { SetValue(LinkNavigatorProperty, value); }
        }

        /// <summary>
        /// Only [url] tags are read in this stub; Modern UI's BBCodeBlock also renders tags such as
        /// [b], [i], [u] and [color].
        /// </summary>
        void Parse(string bbCode)
        {
            Inlines.Clear();
            int start = 0;
            foreach (Match match in m_url.Matches(bbCode ?? string.Empty))
            {
                Inlines.Add(new Run(bbCode.Substring(start, match.Index - start)));
                Hyperlink link = new Hyperlink(new Run(match.Groups[2].Value));
                Uri target = new Uri(match.Groups[1].Value, UriKind.RelativeOrAbsolute);
                link.Click += (sender, e) => (LinkNavigator ?? new DefaultLinkNavigator()).Navigate(target, this);
                Inlines.Add(link);
                start = match.Index + match.Length;
            }

            if (bbCode != null)
            {
                Inlines.Add(new Run(bbCode.Substring(start)));
            }
        }
    }

    /// <summary>
    /// Shows new content at once in this stub, unlike Modern UI, which animates the change from old
    /// to new content.
    /// </summary>
    public class TransitioningContentControl : ContentControl
    {
    }
}
