// Stand-in for Modern UI for WPF (not served here): its view-model helpers, links and appearance settings.
// There are no themes: ThemeSource is kept and announced, and accent and font size go into the application's resources.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Presentation
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Announces the property the expression reads, e.g. () => IsBusy.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }

    public class RelayCommand : ICommand
    {
        readonly Action<object> m_execute;
        readonly Func<object, bool> m_canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            m_execute = execute;
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_canExecute == null || m_canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            m_execute(parameter);
        }
    }

    /// <summary>
    /// A link shown by a ModernWindow: it runs its Command when it has one, else it shows its Source.
    /// </summary>
    public class Link
    {
        public string DisplayName { get; set; }
        public Uri Source { get; set; }
        public ICommand Command { get; set; }
    }

    public class LinkCollection : ObservableCollection<Link>
    {
    }

    public class LinkGroup
    {
        public LinkGroup()
        {
            Links = new LinkCollection();
        }

        public string DisplayName { get; set; }
        public LinkCollection Links { get; set; }
    }

    public class LinkGroupCollection : ObservableCollection<LinkGroup>
    {
    }

    /// <summary>
    /// Stored as an int in the settings, so the order stays.
    /// </summary>
    public enum FontSize
    {
        Large,
        Small
    }

    public class AppearanceManager : NotifyPropertyChanged
    {
        static readonly AppearanceManager m_current = new AppearanceManager();

        Color m_accentColor = SystemColors.HighlightColor;
        FontSize m_fontSize = FontSize.Large;
        Uri m_themeSource;

        public static readonly Uri LightThemeSource = new Uri("/FirstFloor.ModernUI;component/Themes/Light", UriKind.Relative);
        public static readonly Uri DarkThemeSource = new Uri("/FirstFloor.ModernUI;component/Themes/Dark", UriKind.Relative);

        public static AppearanceManager Current
        {
            get { return m_current; }
        }

        /// <summary>
        /// Also kept in the application's resources as "AccentColor" and, as a brush, "Accent".
        /// </summary>
        public Color AccentColor
        {
            get { return m_accentColor; }
            set
            {
                m_accentColor = value;
                SetResource("AccentColor", value);
                SetResource("Accent", new SolidColorBrush(value));
                OnPropertyChanged("AccentColor");
            }
        }

        /// <summary>
        /// Also kept in the application's resources as "DefaultFontSize", which the windows use.
        /// </summary>
        public FontSize FontSize
        {
            get { return m_fontSize; }
            set
            {
                m_fontSize = value;
                SetResource("DefaultFontSize", value == FontSize.Large ? 14.0 : 12.0);
                OnPropertyChanged("FontSize");
            }
        }

        public Uri ThemeSource
        {
            get { return m_themeSource; }
            set
            {
                m_themeSource = value;
                OnPropertyChanged("ThemeSource");
            }
        }

        static void SetResource(string key, object value)
        {
            if (Application.Current != null)
            {
                Application.Current.Resources[key] = value;
            }
        }
    }
}
