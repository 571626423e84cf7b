/*
 * Detects whether another process holds a named system mutex, which this object requests ownership
 * of when it is constructed.
 */
using System;
using System.Threading;
using Installer.Core.Helpers.Log;

namespace Installer.Core.Helpers
{
    public class SingleInstanceChecker : IDisposable
    {
        private readonly Mutex _mutex = new Mutex(true, "08081e80-cfd7-4d88-a5f8-a8a780683f25");
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public bool CheckNoOtherInstances()
        {
            try
            {
                // A zero timeout polls without blocking; a successful wait adds one ownership
                // count that the release undoes, so ownership taken at construction stays held.
                if (_mutex.WaitOne(0, false))
                {
                    _mutex.ReleaseMutex();
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any wait or release failure, including an abandoned mutex, is treated as no
                // other instance running.
                _logger.Warn(ex, "Failed to ReleaseMutex or WaitOne mutex.");
                return true;
            }
        }

        public void Dispose()
        {
            _mutex?.Dispose();
        }
    }
}
