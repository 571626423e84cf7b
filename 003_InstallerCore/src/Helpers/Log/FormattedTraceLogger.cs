/*
 * A trace listener that writes each traced event to a log file as one line of local time, event
 * type and message, separated by pipes.
 */
using System.Diagnostics;

namespace Installer.Core.Helpers.Log
{
    public class FormattedTraceLogger : TextWriterTraceListener
    {
        private const string _dateTimeFormat = "yyyy-MM-dd HH:mm:ss.ffff";

        public FormattedTraceLogger(string logFile) : base(logFile)
        {
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id,
            string message)
        {
            // Applies the listener's filter and drops empty messages; Logger's Trace calls pass
            // only a message, so they arrive through this overload.
            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
                return;
            if (string.IsNullOrEmpty(message))
                return;

            WriteLine($"{System.DateTime.Now.ToString(_dateTimeFormat)}|{eventType}|{message}");
        }
    }
}
