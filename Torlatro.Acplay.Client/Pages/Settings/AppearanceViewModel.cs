/*
 * Backs the appearance settings page by offering choices for font size, accent color and preview
 * bar height. Each selection setter writes the value into GlobalConfig.Appearance.Config and saves
 * at once, and also pushes it into AppearanceManager.Current for font size and accent color. The
 * constructor seeds every selection from the current state, so creating the view model already
 * triggers saves. A subscription to the appearance manager keeps SelectedAccentColor in step when
 * the accent changes elsewhere. Two commands change or reset the background image by updating the
 * config and enqueuing a BackgroundChanged event on the event hub.
 */
using FirstFloor.ModernUI.Presentation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zensatec.ClientModel;
using Zensatec.Configuration;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    /// <summary>
    /// AppearanceView.xaml 的交互逻辑
    /// </summary>
    public class AppearanceViewModel : Injection.ModernUI.InjectedNotifyPropertyChanged
    {
        #region 依赖注入
        [Injection.Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }
        #endregion
        #region 字体大小集合
        /// <summary>
        /// A new array is built on each read, and the SelectedFontSize setter treats any value
        /// other than "大" as small.
        /// </summary>
        public string[] FontSizes { get { return new string[] { "大",  "小" }; } }
        #endregion
        #region 可选颜色集合
        /// <summary>
        /// Filled once in the constructor and never replaced, so the getter needs no change
        /// notification.
        /// </summary>
        private Color[] accentColors;
        public Color[] AccentColors { get { return accentColors; } }
        #endregion
        #region 预览栏高度集合
        /// <summary>
        /// Each key is the height written to config and each value is its display label; the
        /// constructor adds the keys 0, 0.8, 1.5 and 2.2 in that order.
        /// </summary>
        private ObservableCollection<KeyValuePair<double, string>> previewBarHeights;
        public ObservableCollection<KeyValuePair<double, string>> PreviewBarHeights
        {
            get
            {
                return this.previewBarHeights;
            }
            private set
            {
                this.previewBarHeights = value;
                this.OnPropertyChanged("PreviewBarHeights");
            }
        }
        #endregion
        #region 选中字体
        private string selectedFontSize;
        public string SelectedFontSize
        {
            get
            {
                return this.selectedFontSize;
            }
            set
            {
                if (this.selectedFontSize != value)
                {
                    this.selectedFontSize = value;
                    this.OnPropertyChanged("SelectedFontSize");
                    // The mapping must stay the mirror of the constructor: "大" stores
                    // FontSize.Large and "小" stores FontSize.Small, so changing one side alone
                    // flips the saved setting on every restart.
                    AppearanceManager.Current.FontSize = value == "大" ? FontSize.Large : FontSize.Small;
                    // The config keeps the enum's integer value rather than the label string.
                    GlobalConfig.Appearance.Config.FontSize =(int) AppearanceManager.Current.FontSize;
                    GlobalConfig.Appearance.Save();
                }
            }
        }
        #endregion
        #region 选中高度
        private double selectedPreviewBarHeight;
        public double SelectedPreviewBarHeight
        {
            get
            {
                return this.selectedPreviewBarHeight;
            }
            set
            {
                // Unlike the other setters there is no equality check, so every assignment
                // notifies and saves, including the one in the constructor and a rebinding of the
                // same value.
                this.selectedPreviewBarHeight = value;
                this.OnPropertyChanged("SelectedPreviewBarHeight");
                GlobalConfig.Appearance.Config.PreviewBarHeight = this.selectedPreviewBarHeight;
                GlobalConfig.Appearance.Save();
            }
        }
        #endregion
        #region 选中颜色
        private Color selectedAccentColor;
        public Color SelectedAccentColor
        {
            get
            {
                return this.selectedAccentColor;
            }
            set
            {
                // The equality check also ends the loop with the constructor's subscription:
                // setting the manager's AccentColor can report back into
                // UpdateSelectedAccentColor, which assigns the same value and so stops here.
                if (this.selectedAccentColor != value)
                {
                    this.selectedAccentColor = value;
                    this.OnPropertyChanged("SelectedAccentColor");
                    AppearanceManager.Current.AccentColor = value;
                    // Only the red, green and blue channels are persisted; alpha is not saved.
                    GlobalConfig.Appearance.Config.ColorR = AppearanceManager.Current.AccentColor.R;
                    GlobalConfig.Appearance.Config.ColorG = AppearanceManager.Current.AccentColor.G;
                    GlobalConfig.Appearance.Config.ColorB = AppearanceManager.Current.AccentColor.B;
                    GlobalConfig.Appearance.Save();
                }
            }
        }
        #endregion
        #region 命令
        public ICommand ChangeBackgroundCommand { get; set; }
        public ICommand RestoreBackgroundCommand { get; set; }
        #endregion
        #region 构造函数
        public AppearanceViewModel()
        {
            // The palette is fixed here, but an applied accent that is not in this list still
            // becomes SelectedAccentColor through UpdateSelectedAccentColor.
            this.accentColors = new Color[]{ 
                    // http://en.wikipedia.org/wiki/List_of_Microsoft_Metro_colors
                    // lime, green, emerald, teal, cyan, 
                    Color.FromRgb(0xa4, 0xc4, 00), Color.FromRgb(0x60, 0xa9, 0x17), Color.FromRgb(0x00, 0x8a, 0x00), Color.FromRgb(0x00, 0xab, 0xa9), Color.FromRgb(0x1b, 0xa1, 0xe2),
                    // cobalt, indigo, violet, pink, magenta, crimson
                    Color.FromRgb(0x00, 0x50, 0xef), Color.FromRgb(0x6a, 0x00, 0xff), Color.FromRgb(0xaa, 0x00, 0xff), Color.FromRgb(0xf4, 0x72, 0xd0), Color.FromRgb(0xd8, 0x00, 0x73), Color.FromRgb(0xa2, 0x00, 0x25), 
                    // red, orange, amber, yellow, brown, olive
                    Color.FromRgb(0xe5, 0x14, 0x00), Color.FromRgb(0xfa, 0x68, 0x00), Color.FromRgb(0xf0, 0xA3, 0x0A), Color.FromRgb(0xe3, 0xc8, 0x00), Color.FromRgb(0x82, 0x5A, 0x2c), Color.FromRgb(0x6d, 0x87, 0x64), 
                    // steel, mauve, taupe
                    Color.FromRgb(0x64, 0x76, 0x87), Color.FromRgb(0x76, 0x60, 0x8a), Color.FromRgb(0x87, 0x79, 0x4e),
                    // gray, noir
                    Color.FromRgb(0xc0, 0xc0, 0xc0), Color.FromRgb(0, 0, 0)
                    };
            // Reads the current font size back through the same mapping as the SelectedFontSize
            // setter; assigning through the property also saves the config once at startup.
            SelectedFontSize = AppearanceManager.Current.FontSize == FontSize.Large ? "大" : "小";

            ChangeBackgroundCommand = new RelayCommand(ChangeBackground);
            RestoreBackgroundCommand = new RelayCommand(RestoreBackground);

            // This runs the SelectedAccentColor setter, so the RGB channels are saved whenever the
            // current accent differs from the field.
            UpdateSelectedAccentColor();

            var collection = new ObservableCollection<KeyValuePair<double, string>>();
            collection.Add(new KeyValuePair<double, string>(0, "隐藏"));
            collection.Add(new KeyValuePair<double, string>(0.8, "小"));
            collection.Add(new KeyValuePair<double, string>(1.5, "中"));
            collection.Add(new KeyValuePair<double, string>(2.2, "大"));
            this.PreviewBarHeights = collection;
            // Whatever height is in config is taken, even one matching none of the keys, and the
            // setter then saves it back unchanged.
            this.SelectedPreviewBarHeight = GlobalConfig.Appearance.Config.PreviewBarHeight;

            AppearanceManager.Current.PropertyChanged+=(sender, e)=>
            {
                // Both property names are checked so that the accent is picked up whichever one
                // the manager reports; other property changes are ignored.
                if (e.PropertyName == "Accent" || e.PropertyName== "AccentColor")
                {
                    UpdateSelectedAccentColor();
                }
            };
        }
        #region 重置背景
        private void RestoreBackground(object obj)
        {
            bool? result = FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage("确认要重置背景吗？", "确认", System.Windows.MessageBoxButton.OKCancel);
            // Only an explicit false (Cancel) stops the reset; a null result continues.
            if (result.HasValue && !result.Value)
            {
                return;
            }
            // The config entry is cleared and the event carries an empty string, whereas
            // ChangeBackground sends a full path.
            GlobalConfig.Appearance.Config.BackgroundImageFile = string.Empty;
            GlobalConfig.Appearance.Save();
            EventService.EventHub.Enqueue<string>(Events.AppEventTypes.BackgroundChanged, string.Empty);
        }
        #endregion
        #region 更改背景
        private void ChangeBackground(object obj)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                CheckFileExists = true,
                Filter = "jpg文件|*.jpg",
                Title = "选择背景图片"
            };
            bool? result = openFileDialog.ShowDialog();
            if (!result.Value)
            {
                return;
            }
            // Builds <base directory>/Resources/Background/<n>, where Next(100, 999) gives n from
            // 100 to 998 and the name has no extension; a draw of 457, for example, gives
            // .../Resources/Background/457.
            var backgroundFile = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Resources" + System.IO.Path.DirectorySeparatorChar + "Background" + System.IO.Path.DirectorySeparatorChar + new Random(Environment.TickCount).Next(100, 999));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(backgroundFile));
            // Overwrite is true, so a name drawn before is replaced rather than making the copy
            // fail.
            System.IO.File.Copy(openFileDialog.FileName, backgroundFile, true);
            // Only the bare name goes into config, while the event below carries the full path.
            GlobalConfig.Appearance.Config.BackgroundImageFile = System.IO.Path.GetFileName(backgroundFile);
            GlobalConfig.Appearance.Save();
            EventService.EventHub.Enqueue<string>(Events.AppEventTypes.BackgroundChanged, backgroundFile);
        }
        #endregion
        /// <summary>
        /// Shared by the constructor and the change handler so that both go through the
        /// SelectedAccentColor setter and its save.
        /// </summary>
        private void UpdateSelectedAccentColor()
        {
            SelectedAccentColor = AppearanceManager.Current.AccentColor;
        }
        #endregion

    }
}
