/*
 * Finds a process's parent with a WMI query on Win32_Process, checks the parent's name and reads
 * its file version. Any failure, such as a WMI error, a parent that has already exited or denied
 * access to MainModule, is logged as a warning and yields null.
 */
using System;
using System.Diagnostics;
using System.Management;
using Installer.Core.Helpers.Log;

namespace Installer.Core.Helpers
{
    public static class ProcessUtilities
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The file version of the process's parent when the parent is named parentName; null when
        /// it has another name, has ended or can't be inspected.
        /// </summary>
        public static Version GetParentProcessVersion(Process process, string parentName)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    $"SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {process.Id}"))
                using (var results = searcher.Get())
                {
                    // The query filters on one process id, so the first row returns; with no row
                    // at all the method falls through to null.
                    foreach (ManagementBaseObject result in results)
                    {
                        var parentId = Convert.ToInt32(result["ParentProcessId"]);
                        using (var parent = Process.GetProcessById(parentId))
                        {
                            // ProcessName carries no .exe extension, so parentName must be given
                            // without one to match.
                            if (!string.Equals(parent.ProcessName, parentName, StringComparison.OrdinalIgnoreCase))
                            {
                                return null;
                            }
                            Version version;
                            // A missing or non-numeric FileVersion makes TryParse fail, which
                            // gives null.
                            return Version.TryParse(parent.MainModule.FileVersionInfo.FileVersion, out version) ? version : null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Failed to read the version of the parent process {parentName}.");
            }
            return null;
        }
    }
}
