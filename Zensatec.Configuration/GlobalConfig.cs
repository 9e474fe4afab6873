/*
 * Gives each settings group one static ConfigurationManager, all built once on first use of the
 * class and all rooted in the program's base folder. Every part of the program reaches a group
 * through the same field, so they share one manager per group.
 */
using System;
using Torlatro.Configuration;

namespace Zensatec.Configuration
{
    /// <summary>
    /// The program's settings, one group a file (e.g. VideoSettings.xml) in the program's folder.
    /// </summary>
    public static class GlobalConfig
    {
        /// <summary>
        /// The running program's folder rather than the current directory, so the settings are
        /// found however the program is started.
        /// </summary>
        static readonly string ConfigPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Static field initializers run in textual order, so ConfigPath above is already set here;
        /// moving it below these fields would hand the managers null.
        /// </summary>
        public static readonly ConfigurationManager<ConnectionSettings> Connection = new ConfigurationManager<ConnectionSettings>(ConfigPath);
        public static readonly ConfigurationManager<UserSettings> User = new ConfigurationManager<UserSettings>(ConfigPath);
        public static readonly ConfigurationManager<VideoSettings> Video = new ConfigurationManager<VideoSettings>(ConfigPath);
        public static readonly ConfigurationManager<AppearanceSettings> Appearance = new ConfigurationManager<AppearanceSettings>(ConfigPath);
        public static readonly ConfigurationManager<CommentAppearanceSettings> CommentAppearance = new ConfigurationManager<CommentAppearanceSettings>(ConfigPath);
        public static readonly ConfigurationManager<FilterSettings> Filter = new ConfigurationManager<FilterSettings>(ConfigPath);
        public static readonly ConfigurationManager<SaveScreenSettings> SaveScreen = new ConfigurationManager<SaveScreenSettings>(ConfigPath);
        public static readonly ConfigurationManager<ShortcutKeySettings> ShortcutKey = new ConfigurationManager<ShortcutKeySettings>(ConfigPath);
    }
}
