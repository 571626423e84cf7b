/*
 * Logging contract with Info, Debug, Warn and Error levels, each taking a message, an exception or
 * both, plus Flush.
 */
using System;

namespace Installer.Core.Helpers.Log
{
    public interface ILogger
    {
        void Info(string message);
        void Debug(Exception exception, string message);
        void Debug(string message);
        void Warn(Exception exception, string message);
        void Warn(string message);
        void Error(string errorMessage);
        void Error(Exception exception);
        void Error(Exception exception, string message);
        void Flush();
    }
}
