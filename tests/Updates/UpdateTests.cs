using System;
using System.IO;
using System.Threading.Tasks;
using Ionic.Zip;
using StandInServer;
using Torlatro.Acplay.Client.Command;
using Torlatro.Acplay.Client.Model;
using Torlatro.Acplay.ClientLibrary;
using Torlatro.Injection;
using Torlatro.Tests.Build;
using Xunit;
using Zensatec.ClientModel;

namespace Torlatro.Tests.Updates
{
    /// <summary>
    /// Program and plug-in updates, through the managers and commands as the program binds them, against the
    /// stand-in service, which is given a newer release with its package and a newer Tucao plug-in. Tests that set the
    /// process-wide ClientConfiguration share one collection, so none runs beside another.
    /// </summary>
    [Collection(nameof(ClientConfiguration))]
    public sealed class UpdateTests : IDisposable
    {
        private readonly TempFolder m_data = new TempFolder();
        private readonly Server m_server;

        public UpdateTests()
        {
            var files = Path.Combine(m_data.Path, "service", "files");
            Directory.CreateDirectory(files);
            File.WriteAllText(Path.Combine(m_data.Path, "service", "service.json"), @"{
  ""Releases"": { ""Stable"": { ""Version"": ""99.0.0.0"", ""FileName"": ""update.zip"" } },
  ""Plugins"": [ { ""FileName"": ""Zensatec.Provider.TucaoProvider.dll"", ""Version"": ""20990101"" } ]
}");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("version.txt", "99");
                zip.Save(Path.Combine(files, "update.zip"));
            }
            File.WriteAllText(Path.Combine(files, "Zensatec.Provider.TucaoProvider.dll"), "new plug-in");
            m_server = new Server(m_data.Path);
            m_server.Start();
            ClientConfiguration.Current.EndPoint = m_server.EndPoint;
            ManagerRegister.RegisterInjection();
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
            ClientConfiguration.Current.EndPoint = null;
            m_server.Dispose();
            m_data.Dispose();
        }

        private static IUpdateManager UpdateManager
        {
            get { return (IUpdateManager)InjectionContext.Default.Resolve(typeof(IUpdateManager)); }
        }

        [Fact]
        public async Task CheckTellsTheNewerVersion()
        {
            var result = await UpdateManager.CheckProductUpdate(new Version(1, 0, 0, 0));

            Assert.True(result.HasNewVersion);
            Assert.Equal("99.0.0.0", result.NewVersion);
            Assert.Equal(m_server.EndPoint + "files/update.zip", result.UpdatePackage);
        }

        [Fact]
        public async Task BackgroundDownloadLeavesThePackageForTheUpdater()
        {
            var command = new DownloadUpdateBackgroundCommand();
            Assert.True(await command.CanExecute(null));
            await command.Execute(null);

            using (var app = new TempFolder())
            {
                UpdaterTests.RunUpdater(Path.Combine(DownloadUpdateBackgroundCommand.UpdaterFolder, "update.zip"), app.Path);
                Assert.Equal("99", File.ReadAllText(Path.Combine(app.Path, "version.txt")));
            }
        }

        [Fact]
        public async Task PluginUpdateIsStagedThenMovedIntoPlugins()
        {
            Assert.Equal(1, await UpdateManager.CheckAndDownloadProviderUpdate());
            Assert.True(await UpdateManager.HasNonInstalledUpdate());

            Assert.Equal(1, await UpdateManager.InstallProviderUpdate());
            var installed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins", "Zensatec.Provider.TucaoProvider.dll");
            Assert.Equal("new plug-in", File.ReadAllText(installed));
            Assert.Empty(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scratch", "new")));
        }
    }
}
