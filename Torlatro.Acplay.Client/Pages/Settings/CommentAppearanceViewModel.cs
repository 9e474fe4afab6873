/*
 * Exposes the comment display settings for binding and writes each change straight to the shared
 * comment appearance configuration. The constructor first builds the font list. It then loads the
 * saved configuration and copies it into backing fields. Each public setter except FontList and
 * PreviewFontFamily stores the value, raises a change notification, updates the config object and
 * saves it, so every edit is persisted at once. LineCount and LineMaxCount are linked: changing
 * the line count can move the maximum with it. DisplayFont is one entry of the font list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Zensatec.Configuration;
using FirstFloor.ModernUI.Presentation;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    public class CommentAppearanceViewModel : NotifyPropertyChanged
    {
        private string _SelectedFontName;
        private FontFamily _PreviewFontFamily;
        private CommentEffect _Effect;
        private int _Opacity;
        private int _LineCount;
        private int _LineMaxCount;
        private int _MaxCommentCountInScreen;
        private double _Duration;
        private ObservableCollection<DisplayFont> _FontList;
        private bool _IsBoldFont;

        public CommentAppearanceViewModel()
        {
            Generate();
            // Load runs after Generate and before any field is read, so the fields below hold the
            // saved values rather than defaults.
            GlobalConfig.CommentAppearance.Load();
            // Fields are set directly instead of through the setters, so loading neither raises
            // notifications nor triggers a Save for each property.
            _Opacity = GlobalConfig.CommentAppearance.Config.Opacity;
            _LineCount = GlobalConfig.CommentAppearance.Config.LineCount;
            _LineMaxCount = GlobalConfig.CommentAppearance.Config.LineMaxCount;
            // A maximum that is zero or negative, or larger than the line count, falls back to the
            // line count. For example, LineCount 10 with LineMaxCount 0 or 12 gives 10, while 8
            // stays 8.
            if (_LineMaxCount <= 0 || _LineMaxCount > _LineCount)
                _LineMaxCount = _LineCount;
            _Effect = GlobalConfig.CommentAppearance.Config.Effect;
            _MaxCommentCountInScreen = GlobalConfig.CommentAppearance.Config.MaxCommentCountInScreen;
            _Duration = GlobalConfig.CommentAppearance.Config.Duration;
            _PreviewFontFamily = new FontFamily(GlobalConfig.CommentAppearance.Config.FontFamily);
            // The saved name is kept only if the system font collection contains a matching
            // family. Otherwise the fallback goes through the setter, which also saves it to the
            // config and rebuilds the preview font.
            if (Fonts.SystemFontFamilies.Contains(_PreviewFontFamily))
                _SelectedFontName = GlobalConfig.CommentAppearance.Config.FontFamily;
            else
                SelectedFontName = "Microsoft YaHei";
            _IsBoldFont = GlobalConfig.CommentAppearance.Config.IsBoldFont;
        }
        /// <summary>
        /// Builds the font list from the installed font families. A family with a zh-CN name shows
        /// that name and gets Order 0. Any other family shows its default name and gets Order 1. A
        /// family whose names throw while being read is dropped silently by the empty catch.
        /// </summary>
        private void Generate()
        {
            var fontList = new List<DisplayFont>();
            foreach (var systemFontFamily in Fonts.SystemFontFamilies)
            {
                try
                {
                    string name;
                    var newFont = new DisplayFont();
                    if (systemFontFamily.FamilyNames.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage("zh-CN"), out name))
                    {
                        newFont.DisplayName = name;
                        newFont.Order = 0;
                    }
                    else
                    {
                        newFont.DisplayName = systemFontFamily.ToString();
                        newFont.Order = 1;
                    }
                    newFont.FontName = systemFontFamily.Source;
                    // Only the first family with a given Source is kept. The check is a linear
                    // scan of the list built so far.
                    if (fontList.All(df => df.FontName != newFont.FontName))
                    {
                        fontList.Add(newFont);
                    }
                } catch {
                }
            }
            // Order 0 minus Order 1 is -1, so fonts with a zh-CN name sort before all others.
            // Equal orders fall back to a culture-aware, case-insensitive comparison of FontName.
            fontList.Sort((first, second) =>
                          first.Order != second.Order ? first.Order - second.Order : String.Compare(first.FontName, second.FontName, StringComparison.CurrentCultureIgnoreCase));
            // The FontList setter raises no change notification, so a list assigned after the view
            // had bound would not show. Generate runs first in the constructor.
            FontList = new ObservableCollection<DisplayFont>(fontList);
        }

        public string SelectedFontName
        {
            get
            {
                return _SelectedFontName;
            }
            // Besides saving the name, the setter replaces PreviewFontFamily with a FontFamily
            // built from it, so the preview follows the selection.
            set
            {
                _SelectedFontName = value;
                OnPropertyChanged("SelectedFontName");
                GlobalConfig.CommentAppearance.Config.FontFamily = _SelectedFontName;
                GlobalConfig.CommentAppearance.Save();
                PreviewFontFamily = new FontFamily(_SelectedFontName);
            }
        }
        public FontFamily PreviewFontFamily
        {
            get
            {
                return _PreviewFontFamily;
            }
            set
            {
                _PreviewFontFamily = value;
                OnPropertyChanged("PreviewFontFamily");
            }
        }
        public CommentEffect Effect
        {
            get
            {
                return _Effect;
            }
            set
            {
                _Effect = value;
                OnPropertyChanged("Effect");
                GlobalConfig.CommentAppearance.Config.Effect = _Effect;
                GlobalConfig.CommentAppearance.Save();
            }
        }
        public int Opacity
        {
            get
            {
                return _Opacity;
            }
            set
            {
                _Opacity = value;
                OnPropertyChanged("Opacity");
                GlobalConfig.CommentAppearance.Config.Opacity = _Opacity;
                GlobalConfig.CommentAppearance.Save();
            }
        }
        public int LineCount
        {
            get
            {
                return _LineCount;
            }
            // LineMaxCount follows the new value when it equalled the old line count or now
            // exceeds the new one. For example, LineCount 10→6 with max 8 sets max 6; 10→12 with
            // max 10 sets max 12; 10→12 with max 8 leaves 8. In the first two cases the
            // LineMaxCount setter's Save also persists the LineCount written just before.
            // Otherwise Save is called here.
            set
            {
                var oldvalue = _LineCount;
                _LineCount = value;
                OnPropertyChanged("LineCount");
                GlobalConfig.CommentAppearance.Config.LineCount = _LineCount;
                if (LineMaxCount == oldvalue || LineMaxCount > LineCount)
                    LineMaxCount = value;
                else GlobalConfig.CommentAppearance.Save();
                
            }
        }
        public int LineMaxCount
        {
            get
            {
                return _LineMaxCount;
            }
            // This setter saves the value as given and does not compare it with LineCount. The
            // value is only clamped again when LineCount changes or the constructor next loads the
            // config.
            set
            {
                _LineMaxCount = value;
                OnPropertyChanged("LineMaxCount");
                GlobalConfig.CommentAppearance.Config.LineMaxCount = _LineMaxCount;
                GlobalConfig.CommentAppearance.Save();
            }
        }
        public int MaxCommentCountInScreen
        {
            get
            {
                return _MaxCommentCountInScreen;
            }
            set
            {
                _MaxCommentCountInScreen = value;
                OnPropertyChanged("MaxCommentCountInScreen");
                GlobalConfig.CommentAppearance.Config.MaxCommentCountInScreen = _MaxCommentCountInScreen;
                GlobalConfig.CommentAppearance.Save();
            }
        }
        public double Duration
        {
            get
            {
                return _Duration;
            }
            set
            {
                _Duration = value;
                OnPropertyChanged("Duration");
                GlobalConfig.CommentAppearance.Config.Duration = _Duration;
                GlobalConfig.CommentAppearance.Save();
            }
        }
        public ObservableCollection<DisplayFont> FontList
        {
            get
            {
                return _FontList;
            }
            set
            {
                _FontList = value;
            }
        }

        public bool IsBoldFont
        {
            get
            {
                return _IsBoldFont;
            }
            set
            {
                _IsBoldFont = value;
                OnPropertyChanged("IsBoldFont");
                GlobalConfig.CommentAppearance.Config.IsBoldFont = value;
                GlobalConfig.CommentAppearance.Save();
            }
        }
    }

    /// <summary>
    /// FontName holds the family Source, DisplayName the text to show, and Order the sort group
    /// assigned in Generate.
    /// </summary>
    public class DisplayFont
    {
        private string _FontName;
        private string _DisplayName;
        private int _Order;

        public string FontName
        {
            get
            {
                return _FontName;
            }
            set
            {
                _FontName = value;
            }
        }
        public string DisplayName
        {
            get
            {
                return _DisplayName;
            }
            set
            {
                _DisplayName = value;
            }
        }
        public int Order
        {
            get
            {
                return _Order;
            }
            set
            {
                _Order = value;
            }
        }
    }
}
