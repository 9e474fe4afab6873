/*
 * Holds a fixed list of ten background commands and runs them concurrently. RunCommands takes
 * either that whole list or a caller-supplied subset, starts each command through RunCmd, and
 * waits until all of them finish. Each command is first asked whether it can execute. Exceptions
 * thrown by Execute are logged as warnings and swallowed. List order does not set the order of
 * execution, because all the commands start together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torlatro.Acplay.Client.Command;
using Torlatro.Injection;
using Zensatec.ClientModel;
using System.Threading.Tasks;
using Torlatro.Log;

namespace Torlatro.Acplay.Client.Model.Implementation
{
    class CommandManagerImplementation : GeneralInjected, ICommandManager
    {

        private readonly List<IBackgroundCommand> commands;

        /// <summary>
        /// Returns the internal list itself rather than a copy, so callers who change it also
        /// change what a parameterless RunCommands call runs.
        /// </summary>
        public List<IBackgroundCommand> GetAvailableCommands()
        {
            return commands;
        }

        public CommandManagerImplementation()
        {
            commands = new List<IBackgroundCommand>()
            {
                new InitLibrarySettingsBackgroundCommand(),
                new AutoLoginBackgroundCommand(),
                new YaheiToMicroheiBackgroundCommand(),
                new OfficialFilterCommand(),
                new InstallProviderUpdateCommand(),
                new DownloadProviderUpdateCommand(),
                new DownloadUpdateBackgroundCommand(),
                new UpdateCacheBackgroundCommand(),
                new EpTaskBackgroundCommand(),
                new FontInstallCommand()
            };

        }

        /// <summary>
        /// 运行指定的后台命令，未指定时运行全部可用的后台命令
        /// </summary>
        /// <param name="commands">需要执行的后台命令
        /// </param>
        /// <returns></returns>
        public async Task RunCommands(IEnumerable<IBackgroundCommand> commands = null)
        {
            // A null argument selects every built-in command. Any other sequence is copied into a
            // new list before the commands start.
            var commandsList = commands == null ? this.commands : new List<IBackgroundCommand>(commands);
            await TaskEx.WhenAll(commandsList.Select(RunCmd));
        }

        private static Task RunCmd(IBackgroundCommand cmd)
        {
            return TaskEx.Run(async () =>
            {
                // Both CanExecute and Execute receive null as their parameter. A false result
                // skips the command without logging anything.
                if (await cmd.CanExecute(null))
                {
                    Logger.Info("执行后台命令" + cmd.GetType().Name);
                    try
                    {
                        await cmd.Execute(null);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(ex, "执行后台命令失败。");
                    }
                }
            });
        }
    }
}
