/*
 * Sends unhandled exceptions from both the AppDomain and the WPF dispatcher down one HandleCrash
 * path. The constructor subscribes at once, so a crash is caught even before the Append and Add
 * calls supply context. Until then, the stat is skipped and the Sentry extras are null. Those
 * setters can run in any order, and a later call replaces the earlier value. Dispose removes both
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerConfiguration;
using Installer.Core.StatReporter;

namespace Installer.Core
{
    /// <summary>
    /// Reports what the application and its domain leave unhandled: logs it, sends
    /// Stat.InstallerCrashed once a stat reporter was appended, and sends the exception to Sentry
    /// with the configuration's values and the startup arguments.
    /// </summary>
    public class CrashHandler : IDisposable
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly Application _app;
        private readonly AppDomain _domain;
        private readonly ExceptionRavenClient _ravenClient;

        /// <summary>
        /// Each of these stays null until its setter runs, and HandleCrash reads whatever is set at
        /// the moment of the crash.
        /// </summary>
        private IInstallerConfiguration _staticInfo;
        private IStatReporter _statReporter;
        private IInstallerStartupArgs _startupArgs;

        public CrashHandler(Application app, AppDomain domain, ExceptionRavenClient ravenClient)
        {
            _app = app;
            _domain = domain;
            _ravenClient = ravenClient;

            _domain.UnhandledException += OnDomainUnhandledException;
            _app.DispatcherUnhandledException += OnDispatcherUnhandledException;
        }

        public void AppendStaticInfo(IInstallerConfiguration configuration)
        {
            _staticInfo = configuration;
        }

        public void AppendStatReporter(IStatReporter statReporter)
        {
            _statReporter = statReporter;
        }

        public void AddStartupArgs(IInstallerStartupArgs startupArgs)
        {
            _startupArgs = startupArgs;
        }

        public void Dispose()
        {
            _domain.UnhandledException -= OnDomainUnhandledException;
            _app.DispatcherUnhandledException -= OnDispatcherUnhandledException;
        }

        private void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed object and may be something other than an Exception, so its
            // string form is wrapped in a new Exception and HandleCrash always receives one.
            HandleCrash(e.ExceptionObject as Exception ?? new Exception(Convert.ToString(e.ExceptionObject)));
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            HandleCrash(e.Exception);
        }

        private void HandleCrash(Exception exception)
        {
            _logger.Error(exception, "Installer crashed.");
            // Both reporter calls are skipped when no stat reporter was appended.
            _statReporter?.ReportStat(Stat.InstallerCrashed);
            _statReporter?.Flush();

            // StaticInfo holds the configuration object itself, and StartupArgs is null when no
            // startup args were added.
            var extra = new Dictionary<string, object>
            {
                ["StaticInfo"] = _staticInfo,
                ["StartupArgs"] = _startupArgs?.CmdArgs
            };
            _ravenClient.Send(exception, "Installer crashed.", extra);
        }
    }
}
