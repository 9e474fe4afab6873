/*
 * Settings groups are written as XML files and read back through a new ConfigurationManager. The
 * tests cover a group saved through GlobalConfig and one changed through the connection settings
 * page's view model. Tests writing to the base directory delete their file afterwards.
 * GlobalConfig's in-memory groups outlive each test, so the threshold test restores the value it
 * changes. The last test reads from an empty folder and checks the defaults.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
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
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FilterSettings.xml");
            try
            {
                // The compiled Regex is not written; the rest of the rule is.
                GlobalConfig.Filter.Config.CustomFilter = new[] { new FilterItem { FilterString = "^a+$", IsRegex = true, RegexObject = new Regex("^a+$") } };
                GlobalConfig.Filter.Config.LastDownload = "2026-12-01";
                GlobalConfig.Filter.Save();

                // A manager built on the base directory reads FilterSettings.xml from disk, apart
                // from the GlobalConfig instance that wrote it.
                var fresh = new ConfigurationManager<FilterSettings>(AppDomain.CurrentDomain.BaseDirectory).Config;
                Assert.Equal("^a+$", Assert.Single(fresh.CustomFilter).FilterString);
                // IsRegex survives, so the rule can be compiled again after loading.
                Assert.True(fresh.CustomFilter[0].IsRegex);
                Assert.Equal("2026-12-01", fresh.LastDownload);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ClearedThresholdBoxKeepsTheSavedCountAndLaterChangesStillSave()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConnectionSettings.xml");
            // The connection settings page's view model, as the page makes it.
            var page = Activator.CreateInstance(Type.GetType("Torlatro.Acplay.Client.Pages.Settings.ConnectionViewModel, Torlatro.Zensatec.Provider.Acplay.Client"), true);
            var saved = GlobalConfig.Connection.Config.AcplayCommentThresholdCount;
            try
            {
                // The page is created with non-public constructors allowed, and its properties are
                // set by reflection. An empty box is not a number, so the saved count must stay
                // unchanged.
                page.GetType().GetProperty("CommentThreshold").SetValue(page, "");
                // Setting another property saves the page again, and that save must not store
                // anything for the empty box.
                page.GetType().GetProperty("PreferCache").SetValue(page, GlobalConfig.Connection.Config.PreferCache);
                Assert.Equal(saved, GlobalConfig.Connection.Config.AcplayCommentThresholdCount);
                page.GetType().GetProperty("CommentThreshold").SetValue(page, "12");
                // A valid number is parsed and stored straight away.
                Assert.Equal(12, GlobalConfig.Connection.Config.AcplayCommentThresholdCount);
            }
            finally
            {
                GlobalConfig.Connection.Config.AcplayCommentThresholdCount = saved;
                File.Delete(file);
            }
        }

        [Fact]
        public void MissingFilesGiveDefaultsTheCallersCanUse()
        {
            using (var folder = new TempFolder())
            {
                var filter = new ConfigurationManager<FilterSettings>(folder.Path).Config;
                // Parse throws if the default date text is empty or malformed, which fails the
                // test.
                DateTime.Parse(filter.LastDownload);
                // Lists default to empty rather than null, so callers can iterate them without
                // checks.
                Assert.Empty(filter.CustomFilter);
                Assert.Empty(filter.OfficialFilter);
                var connection = new ConfigurationManager<Zensatec.Configuration.ConnectionSettings>(folder.Path).Config;
                DateTime.Parse(connection.LastEpTask);
                Assert.True(connection.EnableMatchService);
                var saveScreen = new ConfigurationManager<SaveScreenSettings>(folder.Path).Config;
                // ToUpper makes the check ignore the case of the default format name.
                Assert.Equal("PNG", saveScreen.Format.ToUpper());
                Assert.Equal("Screenshots", saveScreen.DirectoryPath);
                Assert.NotNull(new ConfigurationManager<CommentAppearanceSettings>(folder.Path).Config.FontFamily);
            }
        }
    }
}
