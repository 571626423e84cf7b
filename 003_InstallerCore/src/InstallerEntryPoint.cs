using Installer.Core.Helpers;
using Installer.Core.Helpers.DI;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.InstallerFlow;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.InstallerFlow.Uninstall;
using Installer.Core.InstallerFlow.Update;
using Installer.Core.StatReporter;
using System;
using System.Threading;
using System.Windows;

namespace Installer.Core
{
    /// <summary>
    /// PApplication bootstrapper. It uses for Installer mediator - <see cref="IInstallerFlow"/>
    /// resolution and stat reporter instance.
    /// </summary>
    public class InstallerEntryPoint : IDisposable
    {
        private readonly Application _app;
        private readonly Action _duplicateInstanceHandler;
        private readonly ILogger _logger;
        private readonly SingleInstanceChecker _instanceChecker;

        private CrashHandler _crashHandler;
        private IStatReporter _stat;

        /// <summary>
        /// Final installer flow which was resolved using command line args.
        /// </summary>
        public IInstallerFlow CurrentFlow { get; private set; }

        /// <param name="app">Application instance.</param>
        /// <param name="duplicateInstanceHandler">Delagate which will be called if another installer instance was found.</param>
        public InstallerEntryPoint(Application app, Action duplicateInstanceHandler)
        {
            _app = app;
            _duplicateInstanceHandler = duplicateInstanceHandler;
            _instanceChecker = new SingleInstanceChecker();

            ApplicationPathes.CreateRequiredFolders();
            //Very first method that should be called. Will set all needed loggers.
            LogManager.ConfigureLogViaCode();

            _logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Called when app startup.
        /// </summary>
        /// <param name="startupArgs">cmd args.</param>
        public void OnStartup(string[] startupArgs)
        {
            //Joining sting cause startupArgs are already trimmed by space.
            var installerArgs = string.Join(" ", startupArgs);
            // The crash handler is created before the single-instance check so that a crash from
            // here on is still reported.
            _crashHandler = new CrashHandler(_app, AppDomain.CurrentDomain, ExceptionRavenClient.Instance);
            
            _logger.Info($"Installer started with arguments {installerArgs}.");

            // A second instance calls the caller's handler and exits with code 1 before any flow
            // is resolved or any stat is sent.
            if (!_instanceChecker.CheckNoOtherInstances())
            {
                _duplicateInstanceHandler();
                _app.Shutdown(1);
                return;
            }

            try
            {
                Bootstrap(installerArgs, _crashHandler);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to bootstrap installer.");
                // The error is logged and then rethrown so the crash handler still sees the
                // failure.
                throw;
            }
        }

        /// <summary>
        /// Called when app need to be disposed.
        /// </summary>
        public void OnExit()
        {
            // Every field may still be null here, because OnExit can run before OnStartup or
            // before Bootstrap has finished.
            try
            {
                //We are knowing this could be null in cases of fast app closing or
                //singleton reinstance.. But we don't care. Many thanks.
                _stat?.Flush();
                _crashHandler?.Dispose();
                _instanceChecker?.Dispose();
                _logger?.Flush();
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "Failed to dispose resources OnExit event.");
            }
        }

        /// <summary>
        /// Dispose all resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose and OnExit do the same thing, so calling both runs the cleanup twice.
            OnExit();
        }

        /// <summary>
        /// Entry point. Custom dependency injection. "Bootstrap" word for this cases use wide in Interprice C++ applications terminology.
        /// </summary>
        private void Bootstrap(string installerArgs, CrashHandler crashHandler)
        {
            //Our custom DI ;)
            var bootstrapper = new InstallerBootstrapper();

            var bootstrapResult = bootstrapper.Bootstrap(installerArgs);

            _logger.Info($"Successfully resolved flow {bootstrapResult.CurrentFlow}.");

            _stat = bootstrapResult.StatReporter;
            var args = bootstrapResult.StartupArgs;

            // The crash handler gets the config, the reporter and the args before anything else
            // can fail, so later crash reports carry them.
            crashHandler.AppendStaticInfo(bootstrapResult.CurrentConfig);
            crashHandler.AppendStatReporter(bootstrapResult.StatReporter);
            crashHandler.AddStartupArgs(args);

            // This throws InvalidOperationException for any mode the switch does not list, which
            // stops the bootstrap.
            SendInstallerInitStat(args.InstallerMode);

            // Silent flows run to the end here, and CurrentFlow stays null for them, so the UI
            // never gets a flow to show.
            if (HandleSilentInstallerFlow(bootstrapResult.CurrentFlow))
            {
                _logger.Info("Silent flow executed. Installer will be shutdowned.");

                _app.Shutdown(1);
                return;
            }

            CurrentFlow = bootstrapResult.CurrentFlow;
        }

        private void SendInstallerInitStat(InstallerMode installerMode)
        {
            switch (installerMode)
            {
                case InstallerMode.Install:
                    _stat.ReportStat(Stat.InstallerInit_Install);
                    break;
                case InstallerMode.Uninstall:
                    _stat.ReportStat(Stat.InstallerInit_Uninstall);
                    break;
                case InstallerMode.Update:
                    _stat.ReportStat(Stat.InstallerInit_Update);
                    break;
                case InstallerMode.HardRemove:
                    _stat.ReportStat(Stat.InstallerInit_HardRemove);
                    break;
                default:
                    throw new InvalidOperationException("Unknown InstallerMode.");
            }
        }

        /// <summary>
        /// Returns true for the four silent flow types even when the run fails, so the installer
        /// still shuts down and the failure is only logged and sent.
        /// </summary>
        private bool HandleSilentInstallerFlow(IInstallerFlow flow)
        {
            var flowName = flow.GetType().Name;

            if (flow is SilentUninstallFlow
                || flow is SilentInstallFlow
                || flow is SilentProductUpdateFlow
                || flow is HardRemoveFlow)
                try
                {
                    _logger.Info($"Try to execute silent flow {flowName}.");

                    // This blocks the startup thread until the flow completes, and
                    // ConfigureAwait(false) keeps its continuations off the UI context.
                    flow.RunFlowAsync(CancellationToken.None, new TotalProgressReporter(new Progress()))
                        .ConfigureAwait(false).GetAwaiter()
                        .GetResult();

                    _logger.Info($"Successfully executed silent flow {flowName}.");
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Failed to execute silent flow {flowName}.");
                    ex.SendToSentry($"Failed to execute installer silent flow {flowName}.");
                    return true;
                }
            return false;
        }
    }
}
