using System.Threading.Tasks;
using Torlatro.Acplay.Client.Model;
using Torlatro.Configuration;
using Torlatro.EventService;
using Zensatec.Configuration;

namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// The part of the start that needs no window: the services bound, and the settings written
    /// when MainWindow closes.
    /// </summary>
    public static class Bootstrapper
    {
        public static void Initialize()
        {
            ManagerRegister.RegisterInjection();
            EventHub.RegisterEventHandler<object>(EventConstants.ConfigurationSaveRequested, SaveConfiguration);
        }

        private static Task SaveConfiguration(object parameter)
        {
            Save(GlobalConfig.Connection);
            Save(GlobalConfig.User);
            Save(GlobalConfig.Video);
            Save(GlobalConfig.Appearance);
            Save(GlobalConfig.CommentAppearance);
            Save(GlobalConfig.Filter);
            Save(GlobalConfig.SaveScreen);
            Save(GlobalConfig.ShortcutKey);
            return TaskEx.FromResult(0);
        }

        private static void Save<T>(ConfigurationManager<T> settings) where T : ConfigurationBase, new()
        {
            // Reading Config first loads a group that nothing has read yet, so Save never writes
            // an empty group over its file.
            var config = settings.Config;
            settings.Save();
        }
    }
}
