using System.Diagnostics;
using SharpRaven.Data;

namespace Installer.Core.Helpers.Log
{
    /// <summary>
    /// Sends the log's error events, as Logger.Error writes them through Trace.TraceError, to
    /// Sentry as messages. Other events and plain writes are not sent.
    /// </summary>
    public class SentryTraceListener : TraceListener
    {
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (eventType == TraceEventType.Error && !string.IsNullOrEmpty(message))
            {
                ExceptionRavenClient.Instance.Send(message, ErrorLevel.Error);
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            TraceEvent(eventCache, source, eventType, id, args == null ? format : string.Format(format, args));
        }

        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }
    }
}
