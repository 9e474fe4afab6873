/*
 * Keeps the play list as an observable collection of file strings. Next and previous items are
 * found from the current file.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Zensatec.ClientModel
{
    public interface IPlayListManager
    {
        ObservableCollection<string> PlayList { get; }

        bool AddFile(string file);

        Task RemoveFile(string file);

        void ResetPlayList(string[] files);

        Task<string> GetNextItem(string currentFile);

        Task<string> GetPreviousItem(string currentFile);

        void ClearPlayList();
    }
}
