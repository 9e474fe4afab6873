/*
 * Runs a set of background commands; the set defaults to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zensatec.ClientModel
{
    public interface ICommandManager
    {
        Task RunCommands(IEnumerable<IBackgroundCommand> commands = null);
    }
}
