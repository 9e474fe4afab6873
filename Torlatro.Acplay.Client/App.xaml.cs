using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Shell;
using Torlatro.EventService;
using Torlatro.EventService.Event;

namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// The program: one copy at a time, showing MainWindow, whose frame opens the home page.
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        [STAThread]
        public static void Main()
        {
            if (!SingleInstance<App>.InitializeAsFirstInstance("Torlatro.Acplay.Client"))
            {
                return;
            }
            // Services are bound before any window or view model asks for them, and the
            // application exists before any window, since DispatchHelper needs Application.Current.
            Bootstrapper.Initialize();
            var application = new App();
            application.InitializeComponent();
            // The home page hands the command line to the LoadEvent handler and starts the
            // background commands once it is loaded.
            application.Run(new MainWindow());
            SingleInstance<App>.Cleanup();
            // A package the background download left is applied by the Updater once this process ends.
            Command.DownloadUpdateBackgroundCommand.StartUpdater();
        }

        /// <summary>
        /// A later start's files or link go to the same handler as this copy's own command line.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // The first argument is the later copy's program path.
            new LoadEvent(args.Skip(1).ToArray()).Invoke();
            MainWindow.Activate();
            return true;
        }
    }
}
