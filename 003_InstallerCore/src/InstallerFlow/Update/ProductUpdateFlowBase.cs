/*
 * Updates one installed product to a given version. It decides whether the update applies,
 * downloads the installer for that version, rewrites the stored install path for two folder
 * migrations, runs the pre-update custom actions, updates through WebInstaller, saves the bundle
 * and runs the post-update actions. The parent process version is read once in the constructor and
 * used by both CanRunFlow and the WebInstaller. RunFlowAsync does all of this in one thread pool
 * task, and the order matters: the path is read after the migrations, and the post actions take
 * the update result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.Helpers.FileSystem;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.InstallingStrategies;
using Installer.Core.Products;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts;
using Installer.Core.XmlContracts.Products;


namespace Installer.Core.InstallerFlow.Update
{
    public abstract class ProductUpdateFlowBase : IInstallerFlow
    {
        private readonly string _productName;
        private readonly Version _versionToUpdate;
        private readonly IBundleProvider _bundleProvider;
        private readonly IStatReporter _statReporter;
        private readonly IConfigurationManager _configurationManager;
        private readonly WebInstaller _webInstaller;
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly CustomAcionExecutor _actionExecutor;

        private readonly Version _parentProcessVersion;

        /// <summary>
        /// Asks the provider for the bundle on every access instead of caching it.
        /// </summary>
        protected Bundle Bundle { get { return _bundleProvider.GetBundle(); } }
        public string ProductName { get { return _productName; } }
        public Version VersionToUpdate { get { return _versionToUpdate; } }
        public IBundleProvider BundleProvider { get { return _bundleProvider; } }

        protected ProductUpdateFlowBase(string productName, Version versionToUpdate, IBundleProvider bundleProvider, IStatReporter statReporter, IConfigurationManager configurationManager)
            : this(productName, versionToUpdate, bundleProvider, statReporter, configurationManager, new InstallingStrategyFactory(), new InstallerDownloader(), new RealFileSystem())
        { }

        /// <summary>
        /// Every dependency except configurationManager is null-checked. The product name and
        /// version are stored without checks.
        /// </summary>
        internal ProductUpdateFlowBase(string productName, Version versionToUpdate, IBundleProvider bundleProvider, IStatReporter statReporter, IConfigurationManager configurationManager, IInstallingStrategyFactory installingFactory, IInstallerDownloader downloader, IFileSystem fileSystem)
        {
            if (bundleProvider == null) throw new ArgumentNullException("bundleProvider");
            if (statReporter == null) throw new ArgumentNullException("statReporter");
            if (installingFactory == null) throw new ArgumentNullException("installingFactory");
            if (downloader == null) throw new ArgumentNullException("downloader");
            if (fileSystem == null) throw new ArgumentNullException("fileSystem");

            _productName = productName;
            _versionToUpdate = versionToUpdate;
            _bundleProvider = bundleProvider;
            _statReporter = statReporter;
            _configurationManager = configurationManager;
            _fileSystem = fileSystem;
            // The logger is named after the concrete subclass, not after this base.
            _logger = LogManager.GetCurrentClassLogger(GetType());

            // Read before the WebInstaller is built, because that object receives the same value.
            _parentProcessVersion = GetParentProcessVersion();
            _webInstaller = new WebInstaller(_logger, downloader, installingFactory, statReporter, _parentProcessVersion);

            // Binds the custom-action executor to the product's pre- and post-update action lists,
            // under the label Update.
            _actionExecutor = new CustomAcionExecutor(
                "Update",
                x => x.PreUpdateActions,
                x => x.PostUpdateActions
                );
        }

        /// <summary>
        /// Returns true in three cases: the parent service version is known and below the target;
        /// the local bundle file lists a product with this name at a lower version; or reading that
        /// bundle throws. For example, parent 1.4 with target 1.5 gives true without reading the
        /// bundle, while parent 1.6 falls through to the bundle check.
        /// </summary>
        public bool CanRunFlow()
        {
            try
            {

                bool canUpdate;
                // When the version is null, the bundle check is used instead.
                if (_parentProcessVersion != null && _parentProcessVersion < _versionToUpdate)
                {
                    canUpdate = true;
                    _logger.Info("Use service version update condition - parent process name: SylaTixService " + string.Format("parent process version: {0}", _parentProcessVersion) + string.Format("version to update: {0}", _versionToUpdate));
                }
                else
                {
                    // Reads the bundle file at the expected path instead of the injected provider,
                    // so it sees what UpdateBundle saved on an earlier run.
                    var bundle = new LocalXmlBundleProvider(ApplicationPathes.BundleExpectedPath);
                    // Version.Parse runs before the name test for each product examined until a
                    // match is found. A malformed version on any of them therefore throws and ends
                    // in the catch below.
                    canUpdate = bundle.GetBundle().Products.Any(x =>
                        {
                            var ver = Version.Parse(x.Version);
                            return x.Name == _productName && ver < _versionToUpdate;
                        });
                    _logger.Info("Use bundle update condition - " + string.Format("version to update: {0}", _versionToUpdate));
                }
                if (!canUpdate)
                {
                    _logger.Warn(string.Format("Can't run UpdateFlow. There are no product with name {0} ", _productName) + string.Format("or product with later version than {0} alredy installed.", _versionToUpdate));
                }
                return canUpdate;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed read local bundle.xml during update flow");
                // Any failure here lets the update go ahead instead of blocking it.
                return true;
            }
        }

        /// <summary>
        /// Returns null when there is no current process. Otherwise it returns the version of the
        /// parent named SylaTixService, as ProcessUtilities resolves it.
        /// </summary>
        private Version GetParentProcessVersion()
        {
            var currentProcess = Process.GetCurrentProcess();
            if (currentProcess == null)
            {
                return null;
            }
            return ProcessUtilities.GetParentProcessVersion(currentProcess, "SylaTixService");
        }

        public Task<InstallerResult> RunFlowAsync(CancellationToken ct, ITotalProgressReporter<int> progress)
        {
            // Passing ct to TaskEx.Run only prevents the start if the token is already cancelled;
            // after that, the token reaches the download, the custom actions and the update calls.
            return TaskEx.Run(async () =>
                {
                    // The check is repeated here, so calling RunFlowAsync without CanRunFlow still
                    // refuses an update that does not apply, by faulting the task.
                    if (!CanRunFlow())
                    {
                        throw new InvalidOperationException(string.Format("Can't run flow. There are no product with name {0} or product with later version than {1} alredy installed.", _productName, _versionToUpdate));
                    }

                    // When DriverChecker.CanSupportSha2 is false, this is only reported as a
                    // statistic and the update continues.
                    if (!DriverChecker.CanSupportSha2())
                    {
                        _statReporter.ReportStat(Stat.UpdateDriverUnsupportedOs);
                    }

                    // Throws an InvalidOperationException if the bundle has no product with this
                    // name. The version is then overwritten so the download targets the requested
                    // version, written with all four components, for example 1.2.0.0.
                    var productToUpdate = Bundle.Products.FirstOrDefault(x => x.Name == _productName)
                        ?? throw new InvalidOperationException($"Bundle has no product with name {_productName}.");
                    // Build and Revision are -1 when the target was given with fewer components,
                    // and the four-part Version constructor rejects negative values, hence
                    // Math.Max; for example, 3.1 becomes 3.1.0.0.
                    productToUpdate.Version = new Version(_versionToUpdate.Major, _versionToUpdate.Minor, Math.Max(_versionToUpdate.Build, 0), Math.Max(_versionToUpdate.Revision, 0)).ToString();
                    // Downloads into the temp folder with file checks and retries, reporting to
                    // the current-operation progress.
                    var filePath = await _webInstaller.DownloadWithFileCheckAndRetryAsync(productToUpdate, ct, progress.CurrentOperationProgress, ApplicationPathes.TempFolder);
                    // Keeps a copy of the downloaded installer in the installer data folder,
                    // replacing any file of the same name; the update itself still uses the temp
                    // path.
                    _fileSystem.CopyFile(filePath, Path.Combine(ApplicationPathes.InstallerDataFolder, Path.GetFileName(filePath)), true);

                    // Each migration re-reads the stored path, so the second one works on whatever
                    // the first one stored.
                    MigrateToDorvato(productToUpdate);
                    MigrateTo86(productToUpdate);

                    // Read after the migrations so that the update targets the rewritten location.
                    var productPath = _configurationManager.GetInstalledProductPath(productToUpdate?.Name);

                    _actionExecutor.ExecutePreActions(productToUpdate, ct);

                    // Replaces the public InstallationParameters on each run with the installed
                    // path and the flag set to false.
                    InstallationParameters = new InstallationParameters(productPath, false);
                    var updateResult = await _webInstaller.UpdateAsync(productToUpdate, ct, progress.CurrentOperationProgress, filePath, InstallationParameters);

                    // The bundle is saved before the post-update actions run, so a failure in
                    // those actions still leaves the new bundle file in place.
                    UpdateBundle();

                    _actionExecutor.ExecutePostActions(updateResult, ct);

                    return InstallerResult.UpdateCompleted;
                }, ct);
        }

        /// <summary>
        /// Rewrites the stored install path when it contains the literal folder name, replacing
        /// every occurrence with ApplicationPathes.Manufacture. The match is case-sensitive, and a
        /// path without the name is left as it is.
        /// </summary>
        private void MigrateToDorvato(Product productToUpdate)
        {
            var productPath = _configurationManager.GetInstalledProductPath(productToUpdate?.Name);
            if (productPath.Contains("Zenvetia"))
            {
                var newPath = productPath.Replace("Zenvetia", ApplicationPathes.Manufacture);
                _configurationManager.AddInstalledProductPath(productToUpdate?.Name, newPath);
            }
        }

        /// <summary>
        /// On a 64-bit OS, moves a stored path from Program Files into Program Files (x86). For
        /// example, C:\Program Files\App becomes C:\Program Files (x86)\App. The first test is
        /// needed because C:\Program Files (x86)\App also contains C:\Program Files and would
        /// otherwise be rewritten a second time.
        /// </summary>
        private void MigrateTo86(Product productToUpdate)
        {
            var productPath = _configurationManager.GetInstalledProductPath(productToUpdate?.Name);
            if (Environment.Is64BitOperatingSystem)
            {
                var programFilesDefaultPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                var programFiles32DefaultPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                if (!productPath.Contains(programFiles32DefaultPath) && productPath.Contains(programFilesDefaultPath))
                {
                    var newPath = productPath.Replace(programFilesDefaultPath, programFiles32DefaultPath);
                    _configurationManager.AddInstalledProductPath(productToUpdate?.Name, newPath);
                }
            }
        }

        private void CleanupAfterUpdate()
        {
        }

        /// <summary>
        /// Passes the current bundle back to the provider, then writes it to the expected path that
        /// CanRunFlow reads on the next run.
        /// </summary>
        private void UpdateBundle()
        {
            _bundleProvider.UpdateBundle(Bundle);
            _bundleProvider.SaveBundleTo(ApplicationPathes.BundleExpectedPath);
        }

        public InstallationParameters InstallationParameters { get; set; }
    }
}
