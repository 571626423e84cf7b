/*
 * Stops the product's background service and its client processes, finding both by process name;
 * the service is uninstalled by running its executable with the -u argument. StopService works in
 * up to three passes: uninstall, then kill and uninstall again, then a final check that throws if
 * the process is still there. StopClient kills every matching client process. Both methods log and
 * rethrow failures and return an executable path, either read from a found process or, for the
 * service, built from the install folder.
 */
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerConfiguration;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.IO;
using TinyIoC;

namespace Installer.Core.HardRemove
{
    class SylaTixProcessManager
    {
        /// <summary>
        /// Product install folder read once at construction; StopService builds the expected
        /// service executable path from it when no service process is running.
        /// </summary>
        private readonly string _installPath;
        
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly string _serviceName = "SylaTixService";
        private readonly string _productName = "SylaTix";

        public SylaTixProcessManager()
        {
            // Resolving from the shared container needs IConfigurationManager registered there
            // first, as InstallerBootstrapper.Bootstrap does; otherwise this resolve throws.
            IConfigurationManager currentConfig = TinyIoCContainer.Current.Resolve<IConfigurationManager>();
            _installPath = currentConfig.GetInstalledProductPath(_productName);
        }

        /// <summary>
        /// Returns the service executable's full path. When a process was found, this is its main
        /// module file name, or empty if that name is null; otherwise it is the expected path under
        /// the install folder.
        /// </summary>
        public string StopService()
        {
            var processDirectoryPath = string.Empty;
            try
            {
                Process serviceProcess = GetServiceProcess();

                if (serviceProcess != null)
                {
                    // Reading MainModule can throw Win32Exception, for example when access to the
                    // process is denied; the first catch logs and rethrows it.
                    processDirectoryPath = GetProcessDirectoryPath(serviceProcess) ?? processDirectoryPath;
                    var serviceFileName = serviceProcess?.MainModule?.FileName;
                    UninstallService(serviceFileName);
                }
                else
                {
                    // No process is running, so the uninstaller is run from its expected location;
                    // UninstallService does nothing if that file does not exist.
                    var serviceExePath = Path.Combine(_installPath, $"{_serviceName}.exe");
                    processDirectoryPath = serviceExePath;
                    UninstallService(serviceExePath);
                }


                // Second pass: if the uninstall left the process running, it is killed, given up
                // to 20 seconds to exit, and the uninstall is run again from the same executable
                // path.
                serviceProcess = GetServiceProcess();
                if (serviceProcess != null)
                {
                    var serviceFileName = serviceProcess?.MainModule?.FileName;
                    KillIfRunning(serviceProcess);
                    serviceProcess.WaitForExit(20000);

                    UninstallService(serviceFileName);
                }

                // Final check: a process still found by name at this point makes the whole call
                // fail.
                serviceProcess = GetServiceProcess();
                if (serviceProcess != null)
                {
                    throw new Exception("Can't uninstall service");
                }

                _logger.Info("SylaTixService uninstalled");
            }
            catch (Win32Exception winExc)
            {
                _logger.Error(winExc, "Error stop service");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error stop service");
                throw;
            }

            return processDirectoryPath;
        }

        /// <summary>
        /// A process that exits between its lookup and the kill needs no kill.
        /// </summary>
        private void KillIfRunning(Process process)
        {
            try
            {
                process.Kill();
            }
            catch (InvalidOperationException)
            {
                // Already exited; the lookup after the kill decides whether it is gone.
            }
        }

        private Process GetServiceProcess()
        {
            // Matches the process name without the .exe extension and returns only the first
            // match, or null when none is running.
            return Process.GetProcessesByName(_serviceName).FirstOrDefault();
        }

        private void UninstallService(string exePath)
        {
            // A null or missing path is skipped silently, since File.Exists returns false for
            // both.
            if (File.Exists(exePath))
            {
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = exePath;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;
                startInfo.Arguments = "-u";
                // Process.Start can return null, hence the null check; the uninstaller gets at
                // most 20 seconds and its exit code is not inspected.
                Process.Start(startInfo)?.WaitForExit(20000);
            }
        }

        private string GetProcessDirectoryPath(Process process)
        {
            string processDirectoryPath = null;
            if (process != null)
            {
                // Returns the main module's full file name, which is the executable path, or null
                // when the process or that name is null.
                if (process?.MainModule?.FileName != null)
                {
                    processDirectoryPath = process.MainModule.FileName;
                }
            }
            return processDirectoryPath;
        }

        /// <summary>
        /// Kills every process named like the product and waits up to 20 seconds for each; the
        /// first one that does not exit in time stops the loop with an exception. Returns the path
        /// read from the last process handled, or empty when none was running.
        /// </summary>
        public string StopClient()
        {
            var processDirectoryPath = string.Empty;
            try
            {
                var processes = Process.GetProcessesByName(_productName);
                foreach (var process in processes)
                {
                    processDirectoryPath = GetProcessDirectoryPath(process);

                    KillIfRunning(process);
                    // WaitForExit returns true at once for a process that had already exited, so a
                    // process that ended before the kill still counts as stopped.
                    if (process.WaitForExit(20000))
                    {
                        _logger.Info("Kill SylaTix process");
                    }
                    else
                    {
                        throw new Exception("Error stop client");
                    }

                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error stop client");
                throw;
            }
            return processDirectoryPath;
        }
    }
}
