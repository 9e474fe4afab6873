/*
 * Runs the real Updater.exe, found beside the test assembly, as a separate process on a zip built
 * with DotNetZip. It then checks which entries landed in the target folder and that the package
 * was removed.
 */
using System.Diagnostics;
using System.IO;
using Ionic.Zip;
using Xunit;

namespace Torlatro.Tests.Build
{
    public class UpdaterTests
    {
        /// <summary>Runs Updater.exe as a process (under Mono off Windows), as the player starts it.</summary>
        public static void RunUpdater(string package, string folder)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(UpdaterTests).Assembly.Location), "Updater.exe");
            // A backslash separator is taken to mean Windows; on other systems the exe runs under
            // mono and is passed as mono's first argument.
            var onWindows = Path.DirectorySeparatorChar == '\\';
            // Every path is quoted so that spaces survive; off Windows this gives, for example,
            // mono "…/Updater.exe" "…/update.zip" "…/app".
            var start = new ProcessStartInfo(onWindows ? exe : "mono",
                (onWindows ? "" : "\"" + exe + "\" ") + "\"" + package + "\" \"" + folder + "\"")
            { UseShellExecute = false, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000));
                // When the updater exits with a non-zero code, its standard error becomes the
                // failure message.
                Assert.True(process.ExitCode == 0, process.StandardError.ReadToEnd());
            }
        }

        [Fact]
        public void PackageIsExtractedOverTheFolderSkippingEscapesAndDeleted()
        {
            using (var temp = new TempFolder())
            {
                var folder = Path.Combine(temp.Path, "app");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "player.txt"), "old");
                var package = Path.Combine(temp.Path, "update.zip");
                using (var zip = new ZipFile())
                {
                    zip.AddEntry("player.txt", "new");
                    zip.AddEntry("plugins/p.txt", "plugin");
                    // This entry would resolve to temp/x, outside the app folder, and the check on
                    // x confirms it is skipped.
                    zip.AddEntry("../x", "outside");
                    zip.Save(package);
                }

                RunUpdater(package, folder);

                Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "player.txt")));
                Assert.Equal("plugin", File.ReadAllText(Path.Combine(folder, "plugins", "p.txt")));
                Assert.False(File.Exists(Path.Combine(temp.Path, "x")));
                Assert.False(File.Exists(package));
            }
        }
    }
}
