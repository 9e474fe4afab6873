/*
 * Runs the Ep task and reports its outcome as a bool.
 */
using System.Threading.Tasks;

namespace Zensatec.ClientModel
{
    public interface IDistributionTaskManager
    {
        Task<bool> ExecuteEpTask();
    }
}
