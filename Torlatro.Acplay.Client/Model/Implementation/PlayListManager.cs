using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Zensatec.Cache.Accessor;
using Zensatec.ClientModel;
using Torlatro.Acplay.Client.Model.Utility;
using Torlatro.Injection;

namespace Torlatro.Acplay.Client.Model.Implementation;

/// <summary>
/// Keeps the in-memory play list and the stored play list in step; every change is applied to both.
/// </summary>
public class PlayListManager : GeneralInjected, IPlayListManager
{
    /// <summary>
    /// Gets or sets the play list accessor
    /// </summary>
    [Inject]
    public IPlayListAccessor PlayListAccessor { get; set; }

    /// <summary>
    /// Gets or sets the Frame Helper manager
    /// </summary>
    [Inject]
    public IFrameHelperManager FrameHelperManager { get; set; }

    /// <summary>
    /// Prepare Play List Manager
    /// </summary>
    public PlayListManager()
    {
        // Blocks on the stored list once at construction, so the collection starts with the saved
        // entries in saved order.
        PlayList = new ObservableCollection<string>(PlayListAccessor.ReadPlayList().Result);
    }

    /// <summary>
    /// Gets the play list
    /// </summary>
    public ObservableCollection<string> PlayList
    {
        get;
        private set;
    }

    /// <summary>
    /// Add a file into play list
    /// </summary>
    /// <param name="file">Filename to play, including full path</param>
    /// <returns>True if succeed</returns>
    public bool AddFile(string file)
    {
        // Duplicates are detected ignoring case, so a path differing only in letter case is not
        // added twice.
        if (!this.PlayList.Any(f => f.Equals(file, StringComparison.CurrentCultureIgnoreCase)))
        {
            this.PlayList.Add(file);
            // The stored list is written only after the in-memory add, and only for a new entry.
            this.PlayListAccessor.AddToPlayList(file).Wait();
            return true;
        }
        else
        {
            return false;   
        }
    }

    /// <summary>
    /// Remove a file in play list
    /// </summary>
    /// <param name="file">Filename to remove, including full path</param>
    /// <returns>Async operation</returns>
    public async Task RemoveFile(string file)
    {
        // The stored entry is removed first; the in-memory removal is exact and case-sensitive,
        // unlike the check in AddFile.
        await PlayListAccessor.RemoveFromPlayList(file);
        this.PlayList.Remove(file);
    }

    /// <summary>
    /// Reset the playlist with the files given
    /// </summary>
    /// <param name="files">A collection of all the full path. Preferably full path of a single file or all supported files in a directory</param>
    public void ResetPlayList(string[] files)
    {
        this.PlayList.Clear();
        this.PlayListAccessor.ClearPlayList().Wait();
        // A single file triggers a search for its sibling episodes; several files are taken as
        // given.
        if (files.Count() == 1)
        {
            string file = files.First();
            string dirname = Path.GetDirectoryName(file);
            string basename = Path.GetFileName(file);
            // The name prefix before the first digit identifies the series, e.g. "Show 03.mkv"
            // gives the prefix "Show ".
            int index = basename.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
            if (index > 0)
            {
                // The prefix is joined to a localized wildcard suffix, so every file in the folder
                // starting with the same prefix matches.
                string pattern = basename.Substring(0, index) + LocalizedStringsLibrary.GetLocalizedStringHelper(Properties.Resources.PlayListManager_AnyFormat);
                var filtered = Directory.GetFiles(dirname, pattern, SearchOption.TopDirectoryOnly).ToList();
                // Unsupported media files are dropped before sorting, so the list holds only
                // playable files.
                filtered.RemoveAll(a => !this.FrameHelperManager.IsMediaFileSupported(a));
                // Natural sorting puts episode 2 before episode 10, which plain string order would
                // not.
                filtered = NaturalSorter.SortNaturally(filtered.ToArray());
                filtered.ForEach(this.PlayList.Add);
                this.PlayListAccessor.AddToPlayList(filtered).Wait();
            }
            else
            {
                // A name starting with a digit has no prefix, so the folder is filtered by a
                // localized numeric-name pattern instead.
                if (index == 0)
                {
                    var allFiles = Directory.GetFiles(dirname, LocalizedStringsLibrary.GetLocalizedStringHelper(Properties.Resources.PlayListManager_AnyFormat));
                    var filtered = allFiles.Where(a => Regex.IsMatch(Path.GetFileName(a), LocalizedStringsLibrary.GetLocalizedStringHelper(Properties.Resources.PlayListManager_NumberFileFormat))).ToList();
                    filtered.RemoveAll(a => !this.FrameHelperManager.IsMediaFileSupported(a));
                    filtered = NaturalSorter.SortNaturally(filtered.ToArray());
                    filtered.ForEach(this.PlayList.Add);
                    this.PlayListAccessor.AddToPlayList(filtered).Wait();
                }
                else
                {
                    // A name without digits gives no series to follow, so only the chosen file is
                    // queued.
                    this.PlayList.Add(files[0]);
                    this.PlayListAccessor.AddToPlayList(files[0]).Wait();
                }
            }
        }
        else
        {
            foreach (string s in files)
            {
                this.PlayList.Add(s);
            }
            this.PlayListAccessor.AddToPlayList(files).Wait();
        }
    }

    /// <summary>
    /// Get the next item in Play List from currentFile, returns null if the input is the last one.
    /// If the next file is missing, it is removed and the file after it is returned
    /// </summary>
    /// <param name="currentFile">Currently playing file</param>
    /// <returns>The next file in play list or null</returns>
    public async Task<string> GetNextItem(string currentFile)
    {
        int currentIndex = this.PlayList.IndexOf(currentFile);
        // At the last item there is nothing further, so null ends playback.
        if (currentIndex == this.PlayList.Count - 1) return null;
        else
        {
            // An unknown current file restarts from the first entry.
            if (currentIndex < 0) currentIndex = 0;
            else currentIndex++;
            string potential = this.PlayList[currentIndex];
            // A missing next file is skipped: the search continues from it, and it is removed only
            // after, because removing it first would lose its position.
            if (!File.Exists(potential))
            {
                string missing = potential;
                potential = await GetNextItem(missing);
                await RemoveFile(missing);
            }
            return potential;
        }
    }

    /// <summary>
    /// Get the previous item in Play List from currentFile, returns the input if it is the first one
    /// and null if the list is empty.
    /// </summary>
    /// <param name="currentFile">Currently playing file</param>
    /// <returns>The previous file in play list</returns>
    public async Task<string> GetPreviousItem(string currentFile)
    {
        int currentIndex = this.PlayList.IndexOf(currentFile);
        // An empty list has no entry to fall back to.
        if (this.PlayList.Count == 0) return null;
        // The first item returns itself, so stepping back never leaves the list.
        if (currentIndex == 0) return currentFile;
        else
        {
            // An unknown current file falls back to the first entry.
            if (currentIndex < 0) currentIndex = 0;
            else currentIndex--;
            string potential = this.PlayList[currentIndex];
            return potential;
        }
    }

    /// <summary>
    /// Clear play list
    /// </summary>
    public void ClearPlayList()
    {
        this.PlayList.Clear();
        this.PlayListAccessor.ClearPlayList().Wait();
    }
}
