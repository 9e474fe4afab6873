/*
 * Defines the play list page and the row type it binds to. When the page loads, it asks the view
 * model from its DataContext to refresh. Each PlayListItem raises a change notification from every
 * setter so bound cells update.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Torlatro.Acplay.Client.Annotations;
using FirstFloor.ModernUI.Presentation;
using Torlatro.Acplay.ClientLibrary;
using System.Windows.Controls;
using Zensatec.Provider;

namespace Torlatro.Acplay.Client.Pages
{
	/// <summary>
	/// The play list page; its view model comes from the XAML.
	/// </summary>
	public partial class PlayList : UserControl
	{
		public PlayList()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The rows are read again from the manager's list each time the page is shown.
		/// </summary>
		private async void PlayList_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// The page needs its DataContext to already be a PlayListViewModel when Loaded fires.
			// Because the handler is async void, an exception from Refresh goes to the dispatcher
			// rather than to a caller.
			await ((PlayListViewModel)DataContext).Refresh();
		}
	}

	public class PlayListItem : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Copying the delegate to a local first means a handler removed between the null check
			// and the call cannot leave the call working on a null.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		private string _FileName;

		public string FileName
		{
			get { return _FileName; }
			// The setter raises the event even when the new value equals the old one. It passes
			// the name explicitly, so the CallerMemberName default is not used here.
			set { _FileName = value; OnPropertyChanged("FileName"); }
		}

		private string _MatchResult;

		public string MatchResult
		{
			get { return _MatchResult; }
			set { _MatchResult = value; OnPropertyChanged("MatchResult"); }
		}

		private string _ThirdPartyCount;

		public string ThirdPartyCount
		{
			get { return _ThirdPartyCount; }
			set { _ThirdPartyCount = value; OnPropertyChanged("ThirdPartyCount"); }
		}

		private ImageSource _FileImage;

		public ImageSource FileImage
		{
			get { return _FileImage; }
			set { _FileImage = value; OnPropertyChanged("FileImage"); }
		}

		private bool _isCaching;

		/// <summary>
		/// 显示弹幕缓存是否可用的按钮
		/// </summary>
		public bool IsCaching
		{
			get { return _isCaching; }
			set { _isCaching = value; OnPropertyChanged("IsCaching"); }
		}
	}
}
