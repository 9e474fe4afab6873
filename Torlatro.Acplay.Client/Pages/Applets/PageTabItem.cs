/*
 * Pairs a tab title with a WPF view that can be replaced later through SetView. It derives from
 * EventBase and reports a fixed identifier string through the overridden Identify property.
 */
using FirstFloor.ModernUI.Presentation;
using Torlatro.Acplay.Client.Player;
using Torlatro.EventService;
using System.Windows;
using System.Windows.Controls;

namespace Torlatro.Acplay.Client.Pages.Applets
{
    class PageTabItem : EventBase
    {
        private UserControl _view;
        public override string Identify => "Content_Cache";
        public string Title { get; set; }
        public UserControl GetView()
        {
            return _view;
        }
        public void SetView(UserControl view)
        {
            _view = view;
        }
        public PageTabItem(string title, UserControl content)
        {
            this.Title = title;
            // Routes the initial view through SetView so that construction and later replacement
            // share one assignment path.
            SetView(content);
        }
    }
}
