using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
  /// <summary>
  /// Keeps one copy of the program running. A later start hands its command line to the copy
  /// already running, through a named pipe, and ends.
  /// </summary>
  public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
  {
    private static Mutex singleInstanceMutex;

    private static string pipeName;

    /// <summary>
    /// True in the first copy, which then listens for later ones. A later copy sends its
    /// arguments (the program path first) and gets false.
    /// </summary>
    public static bool InitializeAsFirstInstance(string uniqueName)
    {
      // Named per user, so each user of the machine runs a copy of their own.
      var applicationIdentifier = uniqueName + Environment.UserName;
      pipeName = applicationIdentifier + "Pipe";
      bool firstInstance;
      singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
      if (firstInstance)
      {
        new Thread(ListenForArguments) { IsBackground = true }.Start();
      }
      else
      {
        SignalFirstInstance(Environment.GetCommandLineArgs());
      }
      return firstInstance;
    }

    public static void Cleanup()
    {
      if (singleInstanceMutex != null)
      {
        singleInstanceMutex.Close();
        singleInstanceMutex = null;
      }
    }

    private static void SignalFirstInstance(IList<string> args)
    {
      using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
      {
        client.Connect(5000);
        using (var writer = new StreamWriter(client))
        {
          foreach (var arg in args)
          {
            writer.WriteLine(arg);
          }
        }
      }
    }

    private static void ListenForArguments()
    {
      while (true)
      {
        var args = new List<string>();
        using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In))
        {
          server.WaitForConnection();
          using (var reader = new StreamReader(server))
          {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
              args.Add(line);
            }
          }
        }
        // The application runs on the thread that owns its windows.
        var application = Application.Current;
        if (application != null)
        {
          application.Dispatcher.BeginInvoke(new Action(() => ((TApplication)application).SignalExternalCommandLineArgs(args)));
        }
      }
    }
  }
}
