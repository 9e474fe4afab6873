/*
 * Wraps a single named log4net logger in static methods. The static constructor fetches the logger
 * and writes start-up entries with the assembly version, OS version, processor count and 64-bit
 * flag. Error, Warning and Debug format the caller's member, file and line into a message and
 * attach the exception, while Info writes a plain message. Every method first checks that its
 * level is enabled.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using log4net;
using StringResources;

// log4net reads its appenders from log4net.config beside the program.
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4net.config")]

namespace Torlatro.Log
{
    public static class Logger
    {
        /// <summary>
        /// Assigned once in the static constructor; the null checks keep calls from failing if it
        /// is not set.
        /// </summary>
        private static readonly ILog log;

        static Logger()
        {
            log = LogManager.GetLogger(StringLookup.GetString(12222));
            // This works inside the static constructor only because log was assigned on the line
            // above; if these calls moved earlier, the null check would silently drop them.
            Info(StringLookup.GetString(12246));
            Info(StringLookup.GetString(12322) + Assembly.GetExecutingAssembly().GetName().Version);
            // The environment details are collected into one string so they appear as a single log
            // entry.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(StringLookup.GetString(12362));
            stringBuilder.Append(StringLookup.GetString(12410) + System.Environment.OSVersion);
            stringBuilder.Append(StringLookup.GetString(12420) + System.Environment.ProcessorCount);
            stringBuilder.Append(StringLookup.GetString(12458) + System.Environment.Is64BitOperatingSystem);
            Info(stringBuilder.ToString());
        }
        /// <summary>
        /// Unless arguments are passed explicitly, the compiler fills the three defaults at each
        /// call site with the calling member, source path and line.
        /// </summary>
        public static void Error(Exception ex,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (log != null && log.IsErrorEnabled)
            {
                // The exception is passed separately, so log4net records it with its own message
                // and stack trace.
                log.Error(string.Format(StringLookup.GetString(12486), memberName, sourceFilePath, sourceLineNumber), ex);
            }
        }

        public static void Warning(Exception ex,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (log != null && log.IsWarnEnabled)
            {
                log.Warn(string.Format(StringLookup.GetString(12594), memberName, sourceFilePath, sourceLineNumber), ex);
            }
        }

        public static void Debug(Exception ex,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (log != null && log.IsDebugEnabled)
            {
                log.Debug(string.Format(StringLookup.GetString(12692), memberName, sourceFilePath, sourceLineNumber), ex);
            }
        }

        /// <summary>
        /// Takes no caller info, so messages appear exactly as given.
        /// </summary>
        public static void Info(String message)
        {
            if (log != null && log.IsInfoEnabled)
            {
                log.Info(message);
            }

        }
    }
}
