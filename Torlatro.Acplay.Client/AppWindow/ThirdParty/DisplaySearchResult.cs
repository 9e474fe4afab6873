/*
 * A search result that notifies bound UI whenever its IsAdded flag is set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zensatec.Provider;

namespace Torlatro.Acplay.Client.AppWindow.ThirdParty
{
    /// <summary>
    ///     这个 DisplaySearchResult 用于绑定到 UI 上显示。
    /// </summary>
    public class DisplaySearchResult : SearchResult, INotifyPropertyChanged
    {
        private bool _isAdded;

        public bool IsAdded
        {
            get { return _isAdded; }
            set
            {
                // The event fires on every set, even when the value does not change.
                _isAdded = value;
                OnPropertyChanged("IsAdded");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
