/*
 * Checks that ConfigurationManager saves its settings as an XML file named after the settings type
 * in the given folder, reads them back in a new manager, and falls back to the field initializers
 * when the file is missing or broken.
 */
using System.IO;
using Torlatro.Configuration;
using Xunit;

namespace Torlatro.Tests.Build
{
    public class SampleSettings : ConfigurationBase
    {
        public string Name = "default";
        public int Count = 3;
    }

    public class ConfigurationTests
    {
        [Fact]
        public void SavedSettingsAreReadBackByANewManager()
        {
            using (var folder = new TempFolder())
            {
                var manager = new ConfigurationManager<SampleSettings>(folder.Path);
                SampleSettings saved = null;
                manager.Saved += (s, e) => saved = e.RefreshedConfiguration;
                manager.Config.Name = "changed";
                manager.Save();
                // The Saved event passes the manager's own Config instance, not a copy.
                Assert.Same(manager.Config, saved);
                Assert.True(File.Exists(Path.Combine(folder.Path, "SampleSettings.xml")));

                Assert.Equal("changed", new ConfigurationManager<SampleSettings>(folder.Path).Config.Name);
            }
        }

        [Fact]
        public void MissingOrBrokenFileGivesDefaults()
        {
            using (var folder = new TempFolder())
            {
                Assert.Equal("default", new ConfigurationManager<SampleSettings>(folder.Path).Config.Name);
                File.WriteAllText(Path.Combine(folder.Path, "SampleSettings.xml"), "<SampleSettings><Count>x");
                var broken = new ConfigurationManager<SampleSettings>(folder.Path);
                // The XML is cut off in the middle of an element, yet loading it gives the
                // initializer's 3 instead of throwing.
                Assert.Equal(3, broken.Config.Count);
            }
        }
    }
}
