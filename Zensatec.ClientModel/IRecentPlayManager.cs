using System;
using System.Threading.Tasks;

namespace Zensatec.ClientModel
{
    public interface IRecentPlayManager
    {
        /// <summary>
        /// Seconds into the file where it was last left, 0 when none is kept.
        /// </summary>
        Task<float> GetExitTimeOfFile(FileInformation file);

        Task AddRecentPlay(FileInformation file, TimeSpan timeSpan);

        Task RemoveRecentPlay(FileInformation file);
    }
}
