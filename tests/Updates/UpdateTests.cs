/*
 * The constructor places an update.zip and a plug-in file under the fixture's service/files
 * folder, which the managers' service hands out. One test downloads the package with the
 * background command and unpacks it with the updater. The other downloads, stages and installs the
 * plug-in through the update manager. Dispose deletes the folders these steps create in the base
 * directory, so each test starts without them.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ionic.Zip;
using Torlatro.Acplay.Client.Command;
using Torlatro.Tests.Build;
using Torlatro.Tests.Managers;
using Xunit;
using Zensatec.ClientModel;

namespace Torlatro.Tests.Updates
{
    /// <summary>
    /// The program's package and a plug-in update, downloaded from the managers' stand-in service (a release 2.0.0.0
    /// and a newer Tucao plug-in), through the command and the manager as the program binds them.
    /// </summary>
    [Collection(nameof(Torlatro.Acplay.ClientLibrary.ClientConfiguration))]
    public sealed class UpdateTests : IDisposable
    {
        public UpdateTests(ManagerFixture fixture)
        {
            var files = Directory.CreateDirectory(Path.Combine(fixture.Data.Path, "service", "files")).FullName;
            using (var zip = new ZipFile())
            {
                // The archive holds only version.txt, whose text the first test checks after
                // unpacking.
                zip.AddEntry("version.txt", "2.0");
                zip.Save(Path.Combine(files, "update.zip"));
            }
            // Plain text, read back after installing to show that the installed file is the
            // downloaded one.
            File.WriteAllText(Path.Combine(files, "Zensatec.Provider.TucaoProvider.dll"), "new plug-in");
        }

        public void Dispose()
        {
            foreach (var folder in new[] { "update_temp", "updater", "scratch", "plugins" })
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
        }

        [Fact]
        public async Task The_background_download_leaves_the_package_where_the_updater_is_told_to_look()
        {
            var command = new DownloadUpdateBackgroundCommand();
            Assert.True(await command.CanExecute(null));
            await command.Execute(null);

            using (var app = new TempFolder())
            {
                // The updater looks in the command's UpdaterFolder, so this fails if the package
                // was left anywhere else.
                UpdaterTests.RunUpdater(Path.Combine(DownloadUpdateBackgroundCommand.UpdaterFolder, "update.zip"), app.Path);
                Assert.Equal("2.0", File.ReadAllText(Path.Combine(app.Path, "version.txt")));
            }
        }

        [Fact]
        public async Task A_plugin_update_is_staged_then_moved_into_the_plugins_folder()
        {
            var updates = ManagerFixture.Get<IUpdateManager>();
            // One plug-in update is downloaded and then reported as not yet installed.
            Assert.Equal(1, await updates.CheckAndDownloadProviderUpdate());
            Assert.True(await updates.HasNonInstalledUpdate());

            Assert.Equal(1, await updates.InstallProviderUpdate());
            var installed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins", "Zensatec.Provider.TucaoProvider.dll");
            Assert.Equal("new plug-in", File.ReadAllText(installed));
            // The staging folder scratch/new is left empty once the file has moved into plugins.
            Assert.Empty(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scratch", "new")));
        }
    }
}
