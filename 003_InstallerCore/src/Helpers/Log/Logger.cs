/*
 * Prefixes each message with the logger's name and sends it to the static Trace class at
 * information, warning or error level, so it goes wherever ConfigureLogViaCode installed
 * listeners.
 */
using System;
using System.Diagnostics;

namespace Installer.Core.Helpers.Log
{
    public class Logger : ILogger
    {
        private readonly string _loggerName;

        public Logger(string loggerName)
        {
            _loggerName = loggerName;
        }

        public void Info(string message)
        {
            Trace.TraceInformation(LayoutMessage(message));
        }

        public void Debug(Exception exception, string message)
        {
        }

        public void Debug(string message)
        {
        }

        public void Warn(Exception exception, string message)
        {
            // The exception variants append the exception's full ToString text, with its stack
            // trace and inner exceptions, after the message.
            var messageWithException = FormatExceptionMessage(exception, message);
            Trace.TraceWarning(LayoutMessage(messageWithException));
        }

        public void Warn(string message)
        {
            Trace.TraceWarning(LayoutMessage(message));
        }

        public void Error(string message)
        {
            Trace.TraceError(LayoutMessage(message));
        }

        public void Error(Exception exception, string message)
        {
            var messageWithException = FormatExceptionMessage(exception, message);
            Trace.TraceError(LayoutMessage(messageWithException));
        }

        public void Error(Exception exception)
        {
            // Here the exception's text alone is the message, so a null exception throws
            // NullReferenceException.
            Trace.TraceError(LayoutMessage(exception.ToString()));
        }

        public void Flush()
        {
            // Flushes every Trace listener, not only this logger's output.
            Trace.Flush();
        }

        private string FormatExceptionMessage(Exception exception, string message)
        {
            return $"{message} Exception details: {exception}";
        }

        private string LayoutMessage(string message)
        {
            // Example: name Installer and message Done give Installer|Done.
            return $"{_loggerName}|{message}";
        }
    }
}
