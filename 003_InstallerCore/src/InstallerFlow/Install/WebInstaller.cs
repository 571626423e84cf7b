/*
 * Downloads a product installer, verifies it, and then installs or updates the product with a
 * strategy from the injected factory. Each stage logs its start and end and sends started,
 * finished or failed stats. DownloadAndInstallAsync chains the two stages, while the generic
 * UpdateAsync expects an installer that is already on disk. A failed update gets one fallback: a
 * hard remove, then a second run of the same strategy. A flag shared by the instance makes sure
 * that fallback is attempted at most once per WebInstaller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Progress;
using Installer.Core.Helpers.Log;
using Installer.Core.HardRemove;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.InstallerFlow.Install
{
    internal class WebInstaller
    {
        private readonly ILogger _logger;

        private readonly IInstallerDownloader _downloader;

        private readonly IInstallingStrategyFactory _installingFactory;

        private readonly IStatReporter _stat;

        /// <summary>
        /// Only used in the update stats; it stays null when the constructor argument is left out.
        /// </summary>
        private readonly Version _versionFromUpdate;

        /// <summary>
        /// Set when the hard remove fallback begins and never cleared in this class. Any later
        /// update failure on the same instance therefore skips the fallback and goes straight to
        /// failure reporting.
        /// </summary>
        private bool _hardRemoveStarted;

        public WebInstaller(ILogger logger,
            IInstallerDownloader downloader,
            IInstallingStrategyFactory installingFactory,
            IStatReporter stat,
            Version versionFromUpdate = null)
        {
            _logger = logger; 
            _downloader = downloader; 
            _installingFactory = installingFactory;
            _stat = stat;
            _versionFromUpdate = versionFromUpdate;
        }

        /// <summary>
        /// The download always targets InstallerDataFolder with the default of five attempts. If
        /// either stage throws, the exception reaches the caller and no result is built.
        /// TargetDirectory in the result is null when no parameters are given.
        /// </summary>
        public async Task<WebInstallResult<T>> DownloadAndInstallAsync<T>(T product, CancellationToken ct, Helpers.Progress.IProgress<int> progress, InstallationParameters installationParameters = null)
            where T : ProductBase
        {
            var installerPath = await DownloadAsync(product, ct, progress);
            var result = await InstallAsync(product, ct, progress, installerPath, installationParameters).ConfigureAwait(false);
            return WebInstallResult<T>.Create(result, installerPath, installationParameters?.TargetDirectory, product);
        }

        private async Task<string> DownloadAsync<T>(
            T product,
            CancellationToken ct,
            Helpers.Progress.IProgress<int> progress,
            int retryAttemp = 5)
            where T : ProductBase
        {
            return await DownloadWithFileCheckAndRetryAsync(product, ct, progress, ApplicationPathes.InstallerDataFolder, retryAttemp).ConfigureAwait(false);
        }

        /// <summary>
        /// No download happens here. The cast to ProductBase selects the private non-generic
        /// overload, so this method does not call itself.
        /// </summary>
        public async Task<WebInstallResult<T>> UpdateAsync<T>(T product, CancellationToken ct, Helpers.Progress.IProgress<int> progress, string installerPath, InstallationParameters installationParameters)
            where T : ProductBase
        {
            var result = await UpdateAsync((ProductBase)product, ct, progress, installerPath, installationParameters).ConfigureAwait(false);
            return WebInstallResult<T>.Create(result, installerPath, installationParameters?.TargetDirectory, product);
        }

        /// <summary>
        /// The strategy is fetched before the try, so an exception from the factory skips the
        /// failure log and stat. Any returned InstallErrorCode, including an error code, is
        /// reported as finished and passed back without being inspected.
        /// </summary>
        public async Task<InstallErrorCode> InstallAsync(ProductBase product, CancellationToken ct, Helpers.Progress.IProgress<int> progress, string installerPath, InstallationParameters installationParameters)
        {
            _logger.Info($"Begin install product {product.Name} from path {installerPath}.");
            var strategy = _installingFactory.GetInstallStrategy(product, installerPath);

            try
            {
                _logger.Info($"Start executing {strategy.GetType()} install strategy for product {product.Name}.");
                _stat.ReportStat(Installer.Core.StatReporter.Stat.InstallComponentStarted(product.StatName));
                var res = await strategy.ExecuteAsync(ct, progress, installationParameters).ConfigureAwait(false);
                _logger.Info($"Finish installing product {product.Name}.");
                _stat.ReportStat(Installer.Core.StatReporter.Stat.InstallComponentFinished(product.StatName));
                return res;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Product {product.Name} setup failed.");
                _stat.ReportStat(Installer.Core.StatReporter.Stat.InstallComponentFailed(product.StatName));
                throw;
            }
        }

        /// <summary>
        /// Runs the update strategy once. For any failure except cancellation, it runs the hard
        /// remove fallback and then executes the same strategy again.
        /// </summary>
        private async Task<InstallErrorCode> UpdateAsync(ProductBase product, CancellationToken ct, Helpers.Progress.IProgress<int> progress, string installerPath, InstallationParameters installationParameters)
        {
            _logger.Info($"Begin updating product {product.Name} from path {installerPath}.");
            var strategy = _installingFactory.GetUpdateStrategy(product, installerPath);

            try
            {
                _logger.Info($"Start executing {strategy.GetType()} update strategy for product {product.Name}.");
                _stat.ReportStat(Installer.Core.StatReporter.Stat.UpdateStart(product.StatName, _versionFromUpdate));
                var res = await strategy.ExecuteAsync(ct, progress, installationParameters).ConfigureAwait(false);
                ReportUpdateFinished(product);
                return res;
            }
            // A cancellation goes straight to the caller: no hard remove and no second attempt.
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                try
                {
                    // On a second fallback attempt, this sends the current exception into the
                    // catch below, which logs it and reports the update as failed.
                    if (_hardRemoveStarted) throw ex;
                    _stat.ReportStat(Installer.Core.StatReporter.Stat.Update_Hard);
                    var remover = new SylaTixHardRemover(progress);
                    // The flag is set before RemoveData runs, so a failure inside the removal or
                    // the retry still counts as the fallback having been used.
                    _hardRemoveStarted = true;
                    remover.RemoveData(true);
                    // The same strategy instance runs again with the same token, progress and
                    // parameters.
                    var res = await strategy.ExecuteAsync(ct, progress, installationParameters).ConfigureAwait(false);
                    ReportUpdateFinished(product);
                    return res;
                }
                catch (Exception fallbackException)
                {
                    // Both exceptions are logged: ex is the first update failure, fallbackException
                    // the failure of the fallback or the rethrow from the guard above.
                    _logger.Error(ex, $"Product {product.Name} update failed.");
                    _logger.Error(fallbackException, $"Product {product.Name} update failed.");
                    _stat.ReportStat(Installer.Core.StatReporter.Stat.UpdateFailed(product.StatName, _versionFromUpdate));
                    // The bare throw rethrows fallbackException, so callers see the last failure
                    // rather than the first one.
                    throw;
                }
            }
        }

        private void ReportUpdateFinished(ProductBase product)
        {
            _logger.Info($"Finish updating product {product.Name}.");
            _stat.ReportStat(Installer.Core.StatReporter.Stat.UpdateFinish(product.StatName, _versionFromUpdate));
        }

        /// <summary>
        /// Public so that callers can choose downloadPath. Any failure left after the retries is
        /// logged, reported as a download failure and rethrown.
        /// </summary>
        public async Task<string> DownloadWithFileCheckAndRetryAsync(ProductBase product, CancellationToken ct, Helpers.Progress.IProgress<int> progress, string downloadPath, int retryAttempt = 5)
        {
            try
            {
                _logger.Info($"Begin download product {product.Name} from {product.GetActualDownloadUrl()}.");
                _stat.ReportStat(Installer.Core.StatReporter.Stat.DownloadComponentStarted(product.StatName));
                var res = await DownloadWithRetryAsync(product, ct, progress, downloadPath, retryAttempt).ConfigureAwait(false);
                _logger.Info($"Finish downloading product {product.Name} from {product.GetActualDownloadUrl()}.");
                _stat.ReportStat(Installer.Core.StatReporter.Stat.DownloadComponentFinished(product.StatName));
                return res;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Downloading product {product.Name} from {product.GetActualDownloadUrl()} is failed.");
                _stat.ReportStat(Installer.Core.StatReporter.Stat.DownloadComponentFailed(product.StatName));
                throw;
            }
        }

        /// <summary>
        /// Passed to Retry as the wait between attempts.
        /// </summary>
        static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(2);

        /// <summary>
        /// One attempt downloads and then verifies. If verification throws, the attempt fails just
        /// as a download error would, so a file that fails the check is downloaded again.
        /// </summary>
        async Task<string> DownloadWithRetryAsync(ProductBase product, CancellationToken ct, Helpers.Progress.IProgress<int> progress, string downloadPath, int retryAttemp)
        {
            var result = await Retry
                .ExecuteWithRetry(async () =>
                {
                    string installerPath = await _downloader.DownloadInstallerAsync(product, ct, progress, downloadPath).ConfigureAwait(false);
                    // A strategy is built here only to call VerifyInstaller and is then discarded.
                    // Installation later asks the factory for a new strategy.
                    _installingFactory.GetInstallStrategy(product, installerPath).VerifyInstaller();
                    return installerPath;
                }, retryAttemp, RetryInterval,
                (attempt, ex) =>
                {
                    _logger.Warn(ex, $"Download installer failed at attempt number: {attempt}");
                    // Progress is reset so the next attempt does not continue from the percentage
                    // where the failed one stopped.
                    progress.Reset();
                }).ConfigureAwait(false);
            return result;
        }
    }
}
