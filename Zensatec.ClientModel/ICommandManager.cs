using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zensatec.ClientModel
{
    public interface ICommandManager
    {
        List<IBackgroundCommand> GetAvailableCommands();

        Task RunCommands(IEnumerable<IBackgroundCommand> commands = null);
    }
}
