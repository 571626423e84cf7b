/*
 * Uninstalls one named product from the bundle and then removes what it left on the machine.
 * RunFlowAsync looks the product up in the bundle and lets the subclass's ShowUninstallOffer
 * decide whether to go on. It then runs the configured pre-actions and the product's uninstall
 * strategy, falling back to a hard remover if the strategy throws. After that it forgets the
 * install path, clears installer data files, uninstall registry keys and startup entries, and runs
 * the post-actions with the strategy's result. Statistics are reported at start, finish and
 * failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.Helpers.Registry.SharedLibrary;
using Installer.Core.HardRemove;
using Installer.Core.Installation;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts;
using Installer.Core.XmlContracts.CustomActions;
using Installer.Core.XmlContracts.Products;
using Microsoft.Win32;

namespace Installer.Core.InstallerFlow.Uninstall
{
    public abstract class UninstallFlowBase : IInstallerFlow
    {
        #region Fields

        /// <summary>
        /// Source of the bundle whose product list is searched by product name.
        /// </summary>
        public readonly IBundleProvider _bundleProvider;
        readonly IStatReporter _stat;
        readonly IInstallingStrategyFactory _installingFactory;
        protected readonly IConfigurationManager ConfigurationManager;
        readonly string _productName;
        readonly CustomAcionExecutor _actionExecutor;
        protected readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Properties

        public string ProductName
        {
            get { return _productName; }
        }

        public IBundleProvider BundleProvider
        {
            get { return _bundleProvider; }
        }

        #endregion

        #region Ctor

        protected UninstallFlowBase(IBundleProvider bundleProvider, IStatReporter stat,
            string productName, IInstallingStrategyFactory installingFactory, IConfigurationManager configurationManager)
        {
            if (bundleProvider == null)
            {
                throw new ArgumentNullException("bundleProvider");
            }
            if (stat == null)
            {
                throw new ArgumentNullException("stat");
            }
            if (productName == null)
            {
                throw new ArgumentNullException("productName");
            }
            if (installingFactory == null)
            {
                throw new ArgumentNullException("installingFactory");
            }

            _bundleProvider = bundleProvider;
            _stat = stat;
            _productName = productName;
            _installingFactory = installingFactory;
            ConfigurationManager = configurationManager;

            // The label and the two selectors pick the pre- and post-uninstall action lists that
            // RunFlowAsync executes around the uninstall.
            _actionExecutor = new CustomAcionExecutor("Uninstall", x => x.PreUninstallActions, x => x.PostUninstallActions);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Passed unchanged to the uninstall strategy; nothing in this class assigns it.
        /// </summary>
        public InstallationParameters InstallationParameters { get; set; }

        public bool CanRunFlow()
        {
            return true;
        }

        /// <summary>
        /// Declining the offer and a finished uninstall both return UninstallCompleted. If
        /// UninstallProduct throws, the exception leaves this method, so cleanup and post-actions
        /// are skipped.
        /// </summary>
        public virtual async Task<InstallerResult> RunFlowAsync(CancellationToken ct,
            ITotalProgressReporter<int> progress)
        {
            var product = GetProductToUninstall();
            if (!ShowUninstallOffer(product))
            {
                return InstallerResult.UninstallCompleted;
            }
            Logger.Info($"Start uninstall flow for product {_productName}.");

            _actionExecutor.ExecutePreActions(product, ct);
            var result = await UninstallProduct(product, ct, progress.CurrentOperationProgress);
            // The product's install path is dropped before cleanup, so it is gone even if cleanup
            // later fails part way.
            ConfigurationManager.RemoveInstalledProductPath(product?.Name);
            CleanupRemainingData(product, ct);
            _actionExecutor.ExecutePostActions(result, ct);

            return InstallerResult.UninstallCompleted;
        }

        /// <summary>
        /// Takes the first product whose name matches exactly; a missing product is an
        /// ArgumentException rather than null, so callers can use the result without checking.
        /// </summary>
        protected Product GetProductToUninstall()
        {
            var bundle = _bundleProvider.GetBundle();
            var product = bundle.Products.FirstOrDefault(x => x.Name == _productName);
            if (product == null)
            {
                throw new ArgumentException(
                $"There are no product {_productName} in bundle {bundle.Id}.", "_productName");
            }
            return product;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Every step runs inside one handler, so a failure is only logged and ends the rest of the
        /// cleanup: a file error other than IO or access stops the removal of registry keys and
        /// startup entries.
        /// </summary>
        void CleanupRemainingData(Product product, CancellationToken ct)
        {
            try
            {
                var files = Directory.EnumerateFiles(ApplicationPathes.InstallerDataFolder);
                foreach (var file in files)
                {
                    TryRemoveFile(file);
                }
                // Asks Windows to delete the data folder itself at the next reboot, since files
                // that could not be deleted now may have been scheduled the same way.
                MoveFileEx(ApplicationPathes.InstallerDataFolder, null, RemoveAfterRebootFlag);

                var provider = new UninstallKeysProvider();
                // An empty Maybe means uninstall keys for any version of the product are returned
                // and deleted.
                var uninstallKeys = provider.QueryUninstallKeys(product.Name, Maybe<Version>.Empty);
                foreach (var key in uninstallKeys)
                {
                    RegistryApi.DeleteKey(key);
                    Logger.Info($"Successfully deleted uninstall key {key}.");
                }

                RemoveSturtupRegistryKeys();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Failed to cleanup remaining data for product {_productName}");
            }
        }

        /// <summary>
        /// Any exception from the strategy, cancellation included, triggers the hard-removal
        /// fallback. That fallback reports NoError with the same installer path when it succeeds.
        /// </summary>
        private async Task<WebInstallResult<Product>> UninstallProduct(Product product,
            CancellationToken ct, Helpers.Progress.IProgress<int> progress)
        {
            _stat.ReportStat(Stat.UninstallStart(product.StatName));

            var installerPath = GetInstallerPath(product);
            var strategy = _installingFactory.GetUninstallStrategy(product, installerPath);

            WebInstallResult<Product> result;
            try
            {
                Logger.Info($"Start execute uninstall strategy {strategy} for product {product.Name}");
                var code = await strategy.ExecuteAsync(ct, progress, InstallationParameters);
                result = WebInstallResult<Product>.Create(code, installerPath, installFolderPath: null, product: product);
                Logger.Info($"Successfully execute uninstall strategy {strategy} for product {product.Name} with result {code}");
                ReportUninstallFinished(product);
            }
            catch (Exception exc)
            {
                Exception uninstallException = exc;
                try
                {
                    // The hard removal runs as a task on the same token, so a token that is
                    // already cancelled makes this await throw and takes the failure branch.
                    result = await TaskEx.Run(() =>
                        {
                            _stat.ReportStat(Stat.Uninstall_Hard);

                            var hardRemover = new SylaTixHardRemover(progress);
                            hardRemover.RemoveData(false);

                            var retVal = WebInstallResult<Product>.Create(InstallErrorCode.NoError, installerPath,
                                installFolderPath: null, product: product);
                            ReportUninstallFinished(product);
                            return retVal;
                        }, ct)
                        .ConfigureAwait(false);
                }
                catch (Exception hardRemoveException)
                {
                    _stat.ReportStat(Stat.UninstallFailed(product.StatName));
                    Logger.Error(uninstallException, $"Failed to execute uninstall strategy {strategy} for product {product.Name}");
                    Logger.Error(hardRemoveException, $"Failed to execute uninstall strategy {strategy} for product {product.Name}");
                    // Rethrows the hard-removal exception; the strategy's exception reaches only
                    // the log.
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Called on both the strategy and the hard-removal success paths; critical products also
        /// report the general Uninstall stat.
        /// </summary>
        void ReportUninstallFinished(Product product)
        {
            _stat.ReportStat(Stat.UninstallFinished(product.StatName));
            if (product.IsCritical)
            {
                _stat.ReportStat(Stat.Uninstall);
            }
        }

        /// <summary>
        /// The installer is expected in the installer data folder under the file name taken from
        /// the download URL. A URL ending in /pkg/setup.msi gives the data folder path followed by
        /// \setup.msi.
        /// </summary>
        string GetInstallerPath(Product product)
        {
            var url = product.GetActualDownloadUrl();
            var fileName = Path.GetFileName(url);
            var path = $"{ApplicationPathes.InstallerDataFolder}\\{fileName}";
            return path;
        }

        /// <summary>
        /// Only IOException and UnauthorizedAccessException are handled, by scheduling the file for
        /// deletion at reboot; other exceptions go up to CleanupRemainingData.
        /// </summary>
        void TryRemoveFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    Logger.Info($"Successfully deleted file {path}.");
                }
            }
            catch (Exception exc)
            {
                if (exc is IOException || exc is UnauthorizedAccessException)
                {
                    if (MoveFileEx(path, null, RemoveAfterRebootFlag)) 
                    {
                        Logger.Info($"Seccessful set remove file {path} after system reboot");    
                    }
                    else
                    {
                        Logger.Error($"Error set remove file {path} after system reboot");
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The startup value named after the product is removed from both the machine-wide and the
        /// per-user key. A missing key gives null and is skipped, and a missing value is ignored
        /// because throwOnMissingValue is false.
        /// </summary>
        void RemoveSturtupRegistryKeys()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ApplicationPathes.StartupRegistryKey, true))
            {
                key?.DeleteValue(_productName, false);
            }

            using (var key = Registry.CurrentUser.OpenSubKey(ApplicationPathes.StartupRegistryKey, true))
            {
                key?.DeleteValue(_productName, false);
            }
        }

        #endregion

        /// <summary>
        /// Returning false ends RunFlowAsync before any action, statistic or removal.
        /// </summary>
        protected abstract bool ShowUninstallOffer(Product product);

        /// <summary>
        /// MOVEFILE_DELAY_UNTIL_REBOOT; with a null new name, MoveFileEx registers the path for
        /// deletion at the next system restart instead of moving it.
        /// </summary>
        private const int RemoveAfterRebootFlag = 0x4;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags);
    }
}
