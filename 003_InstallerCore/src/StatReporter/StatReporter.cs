/*
 * Sends statistics events as HTTP GET requests to a tracker. Each request carries installer,
 * product, bundle and machine identifiers, which are read once at construction, plus the event
 * name and a Unix timestamp. Nothing is sent when the configuration disables statistics. Each
 * request runs on a background task through the Retry helper with a count of 3. Tracked tasks stay
 * in a set until they finish, so Flush can wait for the ones still running. OnceReportStat skips
 * names it has already passed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers;
using Installer.Core.InstallerConfiguration;
using Installer.Core.XmlContracts;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.StatReporter
{
    public class StatReporter : IStatReporter
    {
        private readonly IHttpWebHelper _httpWebHelper;
        private string _installerProdId;
        private readonly string _installerVer;
        private readonly string _mainProdId;
        private readonly string _mainProdVersion;
        private readonly string _stepName;
        private readonly string _computerId;
        private readonly string _bundleId;
        private readonly string _affid;
        private readonly bool _privacySendStatEnabled;
        /// <summary>
        /// Names already passed on by OnceReportStat; entries are never removed, so the memory
        /// lasts for the reporter's lifetime.
        /// </summary>
        private readonly HashSet<string> _uniqueStat = new HashSet<string>();
        /// <summary>
        /// Continuation tasks that have not finished yet; this set is read and changed only under
        /// _runningReportTasksLock.
        /// </summary>
        private readonly HashSet<Task> _runningReportTasks = new HashSet<Task>();
        private readonly object _runningReportTasksLock = new object();

        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        public StatReporter(IInstallerConfiguration configuration, IHttpWebHelper webHelper, Bundle bundle)
        {
            _httpWebHelper = webHelper;
            _installerProdId = DomainsAndConstants.StatProductId;
            _stepName = DomainsAndConstants.StatInstallerStepName;
            _installerVer = Assembly.GetEntryAssembly().GetName().Version.ToString();

            _computerId = configuration.CompId;
            _affid = configuration.Affid;
            _mainProdVersion = GetMainProductVersionFromBundle(bundle);
            _mainProdId = configuration.MainProductId;
            _bundleId = configuration.BundleId;
            _privacySendStatEnabled = configuration.SendStatEnabled;
        }

        public void ReportStat(string substepName)
        {
            // When statistics are disabled, no task is created, so Flush has nothing to wait for.
            if(_privacySendStatEnabled)
            {
                string getUrl = GetFormattedStatMessageUrl(substepName);
                Task task = TaskEx.Run(async () =>
                {
                    try
                    {
                        // Only WebException is caught here; any other exception faults the task
                        // and is logged by the continuation added in HandleNewTask.
                        await Retry.ExecuteWithRetry(() => _httpWebHelper.GetData(getUrl, true), 3);
                        _logger.Info(string.Format("reported {0} step", substepName));
                    }
                    catch (WebException ex)
                    {
                        _logger.Error(ex, string.Format("failed to report step {0}, WebException occurred", substepName));
                    }
                });
                HandleNewTask(task);
            }
        }

        public void OnceReportStat(string substepName)
        {
            // The check and the add happen under one lock, so two concurrent calls with the same
            // name send it once; the lock object is different from the one that guards the task
            // set.
            lock (_runningReportTasks)
            {
                if(_uniqueStat.Contains(substepName))
                {
                    return;
                }
                _uniqueStat.Add(substepName);
                ReportStat(substepName);
            }
        }

        private string GetFormattedStatMessageUrl(string substepName)
        {
            // Seconds since the Unix epoch in UTC, with the fraction cut off by the cast; for
            // example, 90.7 seconds becomes 90.
            var timestampRaw = DateTime.UtcNow - new DateTime(1970, 1, 1);
            var timestampUtcSeconds = (long)timestampRaw.TotalSeconds;
            // All values are inserted without URL escaping, so any '&' or '=' in a name or
            // identifier changes the query string.
            string requestUrl = string.Format("http://{0}/tracker/v1/track?step={1}&substep={2}&affid={3}&bundleId={4}",
                DomainsAndConstants.StatDomain, _stepName, substepName, _affid, _bundleId) +
                string.Format("&device_id={0}&prodID={1}&version={2}&custom1={3}&timestamp={4}",
                _computerId, _mainProdId, _mainProdVersion, _installerVer, timestampUtcSeconds);
            return requestUrl;
        }

        public void Flush()
        {
            Task[] tasks;
            lock (_runningReportTasksLock)
            {
                // The set is copied under the lock so WaitAll never walks a set that other threads
                // are changing; tasks started after this copy are not waited for.
                tasks = _runningReportTasks.ToArray();
            }
            try
            {
                Task.WaitAll(tasks);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Flush");
            }
        }

        private static string GetMainProductVersionFromBundle(Bundle bundle)
        {
            Product product;
            try
            {
                // First throws InvalidOperationException when no product is critical, which goes
                // to the catch below and gives an empty version. With several critical products,
                // the first one is used. A null product list gives null and then an empty version.
                product = bundle.Products?.First(p => p.IsCritical);
            }
            catch (InvalidOperationException)
            {
                _logger.Warn("Bundle contains more than one critical product. Cannot specify main product affid in stat info.");
                return string.Empty;
            }
            return product?.Version ?? string.Empty;
        }

        private void HandleNewTask(Task task)
        {
            // The tracked task is this continuation, which logs a faulted request's exception;
            // Flush waits on the continuation, and HandleFinishedTask removes it.
            task = task.ContinueWith((t) =>
            {
                if (t.Exception != null)
                {
                    _logger.Error(t.Exception, "Task handled exception");
                }
            });
            lock (_runningReportTasksLock)
            {
                _runningReportTasks.Add(task);
            }
            // The removal is attached only after the task is added, so a task that finishes
            // quickly cannot be removed before it is added.
            task.ContinueWith(HandleFinishedTask);
        }

        private void HandleFinishedTask(Task task)
        {
            lock (_runningReportTasksLock)
            {
                _runningReportTasks.Remove(task);
            }
        }
    }
}
