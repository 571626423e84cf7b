/*
 * Creates Logger instances named after the calling class and sets up the process-wide Trace
 * listeners those loggers write to.
 */
using System;
using System.Diagnostics;

namespace Installer.Core.Helpers.Log
{
    public class LogManager
    {
        private const string DefaultLoggerName = "DefaultLogger";
        private const string LogFileName = "installer.log";
        
        public static ILogger GetCurrentClassLogger()
        {
            var className = GetClassFullName();
            return new Logger(className);
        }

        public static ILogger GetCurrentClassLogger(Type type)
        {
            return new Logger(type.Name);
        }

        public static void ConfigureLogViaCode()
        {
            // Replaces all Trace listeners, the default one included, with file, console and
            // SentryTraceListener listeners; until this runs, Logger output reaches only the
            // listeners already present.
            FormattedTraceLogger fileLogger =
                new FormattedTraceLogger($"{ApplicationPathes.InstallerDataFolder}\\{LogFileName}");
            Trace.Listeners.Clear();
            Trace.Listeners.Add(fileLogger);
            Trace.Listeners.Add(new ConsoleTraceListener(false));
            Trace.Listeners.Add(new SentryTraceListener());
            // AutoFlush makes every write reach the file at once.
            Trace.AutoFlush = true;
            Trace.IndentSize = 4;
            // These blank lines are written straight to the listener, so they bypass TraceEvent's
            // empty-message check and do appear in the file.
            fileLogger.WriteLine(string.Empty);
            fileLogger.WriteLine(string.Empty);
        }

        private static string GetClassFullName()
        {
            try
            {
                // Frame 0 is this method and frame 1 is GetCurrentClassLogger, so the walk starts
                // at the caller; frames from mscorlib.dll are skipped, and a frame without a
                // declaring type yields its method name.
                int i = 2;
                string className;
                Type declaringType;
                do
                {
                    var method = new StackFrame(i, false).GetMethod();
                    declaringType = method.DeclaringType;
                    if (declaringType == null)
                    {
                        className = method.Name;
                        break;
                    }
                    i++;
                    className = declaringType.Name;
                } while (declaringType.Module.Name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase));
                // Returns the short type name; any exception during the walk, for example a null
                // method after running past the end of the stack, gives DefaultLoggerName.
                return className;
            }
            catch (Exception)
            {
                return DefaultLoggerName;
            }
        }
    }
}
