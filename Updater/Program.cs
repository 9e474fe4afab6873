/*
 * Applies an update package given as a zip path and a destination folder on the command line. It
 * waits for the player process to exit, then extracts each entry that resolves inside the
 * destination, overwriting existing files, and finally deletes the package.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;

namespace Updater
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // With fewer than two arguments it shows a message and exits without touching any
            // file.
            if (args.Length < 2)
            {
                MessageBox.Show("Arguments error.");
                return;
            }
            var packagePath = args[0].Trim('\"');
            var destination = args[1].Trim('\"');
            // Extraction would fail on files locked by the running player, so this polls every 500
            // ms until no player process (named after its assembly) remains.
            while (Process.GetProcessesByName("Torlatro.Zensatec.Provider.Acplay.Client").Any())
            {
                Thread.Sleep(500);
            }
            using (var zip = ZipFile.Read(packagePath))
            {
                foreach (var entry in zip.Entries.ToList())
                {
                    // Entries whose combined path leaves the destination, such as ../x.dll, are
                    // skipped.
                    if (!IsInsideFolder(destination, entry.FileName))
                    {
                        continue;
                    }
                    entry.Extract(destination, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            if (File.Exists(packagePath))
            {
                // Clearing attributes first lets a read-only package be deleted.
                File.SetAttributes(packagePath, FileAttributes.Normal);
                File.Delete(packagePath);
            }
        }

        private static bool IsInsideFolder(string root, string entryName)
        {
            // The trailing separator stops a sibling such as C:\AppOld from matching root C:\App.
            var basePath = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                           + Path.DirectorySeparatorChar;
            var target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
