/*
 * Backs the video settings page: each bindable property mirrors one field of
 * GlobalConfig.Video.Config, which the constructor reads once, and each setter writes it back and
 * calls Save at once. Setters raise PropertyChanged before saving, and none compares the new value
 * with the old, so assigning the same value still saves. The two player-kernel flags share one
 * save routine that writes both together.
 */
using Zensatec.Configuration;
using FirstFloor.ModernUI.Presentation;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    public class VideoViewModel:NotifyPropertyChanged
    {
        private bool enableHardwareAcceleration;
        private bool enableSafeMode;
        private bool enableSubtitleAutoDetection;
        private ObservableCollection<KeyValuePair<int, string>> autoDetectLevel;
        private int autoDetectLevelSelection;
        private bool useVlcKernel;
        private bool useWmpKernel;
        public VideoViewModel()
        {
            // Fields are assigned directly rather than through the setters, so building the view
            // model raises no change notifications and does not save the configuration.
            enableHardwareAcceleration = GlobalConfig.Video.Config.EnableHardwareAcceleration;
            enableSafeMode = GlobalConfig.Video.Config.EnableSafeMode;
            enableSubtitleAutoDetection = GlobalConfig.Video.Config.EnableSubtitleAutoDetection;

            useVlcKernel = GlobalConfig.Video.Config.UseVlcKernel;
            useWmpKernel = GlobalConfig.Video.Config.UseWmpKernel;

            // Keys 0 to 4 equal their positions in the list, so a selected index and a key are the
            // same number; for example, the third entry is 2.
            autoDetectLevel = new ObservableCollection<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0,"最快"),
                new KeyValuePair<int, string>(1,"更快"),
                new KeyValuePair<int, string>(2,"平衡"),
                new KeyValuePair<int, string>(3,"更准确"),
                new KeyValuePair<int, string>(4,"最准确（推荐）")
            };
            // The stored level is taken as is; a value outside 0 to 4 has no entry with that key
            // in the list.
            autoDetectLevelSelection = GlobalConfig.Video.Config.SubtitleAutoDetectLevel;

        }
        public bool EnableHardwareAcceleration
        {
            get { return enableHardwareAcceleration; }
            set
            {
                // The field is set before notifying so bound readers get the new value; Save runs
                // last, after the view has already changed.
                enableHardwareAcceleration = value;
                OnPropertyChanged("EnableHardwareAcceleration");

                GlobalConfig.Video.Config.EnableHardwareAcceleration = enableHardwareAcceleration;
                GlobalConfig.Video.Save();
            }
        }
        public bool EnableSafeMode
        {
            get { return enableSafeMode; }
            set
            {
                enableSafeMode = value;
                OnPropertyChanged("EnableSafeMode");

                GlobalConfig.Video.Config.EnableSafeMode = enableSafeMode;
                GlobalConfig.Video.Save();
            }
        }
        public bool EnableSubtitleAutoDetection
        {
            get { return enableSubtitleAutoDetection; }
            set
            {
                enableSubtitleAutoDetection = value;
                OnPropertyChanged("EnableSubtitleAutoDetection");

                GlobalConfig.Video.Config.EnableSubtitleAutoDetection = enableSubtitleAutoDetection;
                GlobalConfig.Video.Save();
            }
        }
        public ObservableCollection<KeyValuePair<int, string>> AutoDetectLevel
        {
            get { return autoDetectLevel; }
            set
            {
                // Replacing the list only notifies the view; unlike the other setters it touches
                // no configuration.
                autoDetectLevel = value;
                OnPropertyChanged("AutoDetectLevel");
            }
        }
        public int AutoDetectLevelSelection
        {
            get { return autoDetectLevelSelection; }
            set
            {
                autoDetectLevelSelection = value;
                OnPropertyChanged("AutoDetectLevelSelection");

                // The number goes to SubtitleAutoDetectLevel, the same setting the constructor
                // reads.
                GlobalConfig.Video.Config.SubtitleAutoDetectLevel = autoDetectLevelSelection;
                GlobalConfig.Video.Save();
            }
        }
        /// <summary>
        /// 使用Vlc内核变更事件
        /// </summary>
        public bool UseVlcKernel
        {
            get { return useVlcKernel; }
            set
            {
                useVlcKernel = value;
                OnPropertyChanged("UseVlcKernel");
                // Saving goes through SwitchPlayerKernal, so the WMP flag is written along with
                // this one.
                SwitchPlayerKernal();
            }
        }
        /// <summary>
        /// 保存新的视频解码内核设置
        /// </summary>
        private void SwitchPlayerKernal()
        {
            // Each kernel setter changes only its own field; writing both fields here keeps the
            // stored pair equal to what the view model holds.
            GlobalConfig.Video.Config.UseVlcKernel = useVlcKernel;
            GlobalConfig.Video.Config.UseWmpKernel = useWmpKernel;
            GlobalConfig.Video.Save();
        }
        /// <summary>
        /// 使用WMP内核变更事件
        /// </summary>
        public bool UseWmpKernel
        {
            get { return useWmpKernel; }
            set
            {
                useWmpKernel = value;
                OnPropertyChanged("UseWmpKernel");
                SwitchPlayerKernal();
            }
        }
    }
}
