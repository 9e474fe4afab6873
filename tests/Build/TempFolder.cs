/*
 * Each instance creates a uniquely named folder under temp/torlatro-tests and removes it with its
 * contents on Dispose.
 */
using System;
using System.IO;

namespace Torlatro.Tests
{
    /// <summary>A fresh folder under the temp path, deleted on Dispose.</summary>
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "torlatro-tests", Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public void Dispose()
        {
            // An IOException, such as one from a file still held open, is ignored and leaves the
            // folder behind instead of failing the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
