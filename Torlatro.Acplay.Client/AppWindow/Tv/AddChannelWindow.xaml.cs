/*
 * Adds a user TV channel. The dialog binds to a ChannelViewModel holding the name, URL and a
 * playback length picked from a fixed list of hour/label pairs. On Add it checks the name, then
 * the URL, then asks for confirmation. Only after that does it send trimmed values, the chosen
 * hour count and the current user's id and token to the injected TvManager. DialogResult is true
 * only when that call returns without throwing.
 */
using System;
using System.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;
using Newtonsoft.Json.Linq;
using Zensatec.ClientModel;


// ReSharper disable once CheckNamespace
namespace Torlatro.Acplay.Client.AppWindow.Tv
{
    /// <summary>
    /// AddChannelWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddChannelWindow
    {
        private ChannelViewModel viewModel;

        /// <summary>
        /// Filled through [Inject]. Both injected managers are dereferenced in the Add handler, so
        /// they must be set before Add is clicked.
        /// </summary>
        [Inject]
        public ITvManager TvManager { get; set; }
        
        [Inject]
        public IUserManager UserManager { get; set; }

        public AddChannelWindow()
        {
            InitializeComponent();
            viewModel = new ChannelViewModel();
            DataContext = viewModel;
        }

        private async void AddButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The name must contain non-whitespace and be at most 50 characters after trimming.
            // For example, "  News  " passes as 4 characters.
            if (string.IsNullOrWhiteSpace(viewModel.Name) ||
                viewModel.Name.Trim().Length > 50)
            {
                ModernDialog.ShowMessage("频道名称不能为空且长度不能超过50字。", "", MessageBoxButton.OK);
                return;
            }
            if (string.IsNullOrWhiteSpace(viewModel.Url) ||
                !Uri.IsWellFormedUriString(viewModel.Url, UriKind.Absolute) ||
                viewModel.Url.EndsWith("txt", StringComparison.InvariantCultureIgnoreCase))
            {
                ModernDialog.ShowMessage("频道地址不正确或者指向了txt文件，请重新输入。", "", MessageBoxButton.OK);
                return;
            }
            // A closed dialog that yields a null result counts as No.
            if(!ModernDialog.ShowMessage("由于这是内测版本，播放列表和弹幕均不会自动更新，需要你在Show网页上手动点击更新。确定要添加吗？",
                                          "提示", MessageBoxButton.YesNo).GetValueOrDefault())
                return;
            try
            {
                // Disabled while the request is awaited so a second click cannot send the channel
                // twice.
                AddButton.IsEnabled = false;
                // Hour comes from the picked pair: choosing "1天" sends 24.
                await TvManager.AddUserChannel(viewModel.Name.Trim(), viewModel.Url.Trim(), viewModel.SelectedTimeLength.Hour, UserManager.Status.UserId,
                    UserManager.Status.Token);
                // A true DialogResult tells the code that opened this dialog that the request
                // finished without an exception.
                DialogResult = true;
                Close();
            }
            catch(Exception exception)
            {
                // The server outcome is unknown here, so the message includes the exception text.
                // The button is re-enabled so the user can try again.
                ModernDialog.ShowMessage("当服务器返回异常时会出现这种提示，可能添加失败了，也有可能成功了，请查看一下你的个人频道列表。\r\n" + 
                                         exception, "UmamiAddBufu", MessageBoxButton.OK);
                AddButton.IsEnabled = true;
            }
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }

    /// <summary>
    /// Pairs the hour count that is sent to the server with the label shown in the picker.
    /// </summary>
    public class HourTimePair
    {
        public int Hour { get; set; }
        public string Time { get; set; }

        public HourTimePair(int hour, string time)
        {
            Hour = hour;
            Time = time;
        }
    }
}

namespace Torlatro.Acplay.Client.AppWindow.Tv
{
    /// <summary>
    /// Serves as the dialog's DataContext. Each setter except TimeLength raises a change
    /// notification named after its property, so bound controls refresh. TimeLength is assigned
    /// only once, in the constructor.
    /// </summary>
    internal class ChannelViewModel : InjectedNotifyPropertyChanged
    {
        private string _name;
        private string _Url;
        private HourTimePair _SelectedTimeLength;
        private System.Collections.ObjectModel.ObservableCollection<HourTimePair> _TimeLength;

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public string Url
        {
            get { return _Url; }
            set { _Url = value; OnPropertyChanged("Url"); }
        }

        public HourTimePair SelectedTimeLength
        {
            get { return _SelectedTimeLength; }
            set { _SelectedTimeLength = value; OnPropertyChanged("SelectedTimeLength"); }
        }

        public System.Collections.ObjectModel.ObservableCollection<HourTimePair> TimeLength
        {
            get { return _TimeLength; }
            set { _TimeLength = value; }
        }

        /// <summary>
        /// Builds ten choices from 6 hours up to 30 days and preselects the first. This way
        /// SelectedTimeLength.Hour has a value even if the user never opens the picker.
        /// </summary>
        public ChannelViewModel()
        {
            
            System.Collections.ObjectModel.ObservableCollection<HourTimePair> list = 
                new System.Collections.ObjectModel.ObservableCollection<HourTimePair>();
            list.Add(new HourTimePair(6, "6小时"));
            list.Add(new HourTimePair(12, "12小时"));
            list.Add(new HourTimePair(24, "1天"));
            list.Add(new HourTimePair(48, "2天"));
            list.Add(new HourTimePair(72, "3天"));
            list.Add(new HourTimePair(120, "5天"));
            list.Add(new HourTimePair(168, "7天"));
            list.Add(new HourTimePair(240, "10天"));
            list.Add(new HourTimePair(360, "15天"));
            list.Add(new HourTimePair(720, "30天"));
            
            TimeLength = list;
            SelectedTimeLength = TimeLength[0];
        }
    }
}
