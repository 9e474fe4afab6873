using System;
using System.IO;
using Torlatro.Configuration;
using Xunit;
using Zensatec.Configuration;

namespace Torlatro.Tests.Settings
{
    public class SettingsTests
    {
        [Fact]
        public void GroupSavedThroughGlobalConfigIsReadBackByAFreshManager()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShortcutKeySettings.xml");
            try
            {
                GlobalConfig.ShortcutKey.Config.LargeRewindMilliseconds = 45000;
                GlobalConfig.ShortcutKey.Save();

                var fresh = new ConfigurationManager<ShortcutKeySettings>(AppDomain.CurrentDomain.BaseDirectory);
                Assert.Equal(45000, fresh.Config.LargeRewindMilliseconds);
                Assert.Equal(1000, fresh.Config.ForwardMilliseconds);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MissingFilesGiveDefaultsTheCallersCanUse()
        {
            using (var folder = new TempFolder())
            {
                var connection = new ConfigurationManager<ConnectionSettings>(folder.Path).Config;
                DateTime.Parse(connection.LastEpTask);
                Assert.True(connection.EnableMatchService);
                var saveScreen = new ConfigurationManager<SaveScreenSettings>(folder.Path).Config;
                Assert.Equal("PNG", saveScreen.Format.ToUpper());
                Assert.Equal("Screenshots", saveScreen.DirectoryPath);
                Assert.NotNull(new ConfigurationManager<CommentAppearanceSettings>(folder.Path).Config.FontFamily);
            }
        }
    }
}
