using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Installer.Core.Helpers.Log;

namespace Installer.Core
{
    public static class ProcessExt
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private static readonly int _processCloseWaitTime = 250;

        /// <summary>
        /// Each check that fails or throws means "not alive". A process we lack rights to open also
        /// counts as not alive.
        /// </summary>
        public static bool IsAlive(this Process process)
        {
            try
            {
                if (process.Id == 0)
                {
                    return false;
                }

                // Throws if no process with this id exists any more.
                Process.GetProcessById(process.Id);
            }
            catch (InvalidOperationException) //raised in all platforms if process has already ended
            {
                return false;
            }
            catch (ArgumentException) //raised in Windows if process has already ended
            {
                return false;
            }

            try
            {
                if (process.Handle == IntPtr.Zero)
                {
                    return false; //no permissions
                }
            }
            catch (Win32Exception) //raised when the process can't be opened
            {
                return false; //no permissions
            }

            return !process.HasExited;
        }

        /// <summary>
        /// Asks for a graceful close first, allows 250 ms, then kills. Errors are logged, not
        /// thrown. The process is disposed only when it was alive on entry.
        /// </summary>
        public static async Task SafeCloseProcess(this Process process)
        {
            if (!ProcessExt.IsAlive(process))
            {
                return;
            }

            try
            {
                //send shutdown message to a process
                if (!process.CloseMainWindow())
                {
                    //if CloseMainWindow() not guarantee destroy process then force kill it
                    process.Kill();
                }

                await TaskEx.Delay(_processCloseWaitTime).ConfigureAwait(false);
                if (ProcessExt.IsAlive(process))
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Can't stop process.");
            }
            finally
            {
                process.Dispose();
            }
        }
    }
}
