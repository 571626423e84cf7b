/*
 * Repairs an installed product from the bundle. It picks the product by name, asks an update
 * service which version to use, downloads that MSI or falls back to a local copy, runs the hard
 * remover and reinstalls into the folder recorded in the configuration. Afterwards a fixed set of
 * post actions runs, the install folder is saved back through the configuration manager, and
 * start, finish and failure statistics are reported. RunFlowAsync drives these steps in order on a
 * worker task.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Markup;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.HardRemove;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.InstallingStrategies;
using Installer.Core.Products;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts;
using Installer.Core.XmlContracts.CustomActions.PostInstall;
using Installer.Core.XmlContracts.Products;
using Newtonsoft.Json.Linq;
using IPostInstallCustomAction = Installer.Core.XmlContracts.CustomActions.PostInstallCustomActionBase;
using IPreInstallCustomAction = Installer.Core.XmlContracts.CustomActions.PreInstallCustomActionBase;
namespace Installer.Core.InstallerFlow.Repair
{
    internal class RepairFlow : IInstallerFlow
    {
        private readonly IBundleProvider _bundleProvider;
        private readonly IStatReporter _statReporter;
        private readonly IConfigurationManager _configurationManager;
        /// <summary>
        /// Used for both download and install; built here with its own downloader and strategy
        /// factory, and null as its last argument.
        /// </summary>
        private readonly WebInstaller _webInstaller;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly CustomAcionExecutor _actionExecutor;


        public RepairFlow(IBundleProvider bundleProvider,
            IStatReporter statReporter,
            IConfigurationManager configurationManager)
        {
            _bundleProvider = bundleProvider;
            _statReporter = statReporter;
            _configurationManager = configurationManager;
            _webInstaller = new WebInstaller(_logger,
                new InstallerDownloader(),
                new InstallingStrategyFactory(),
                statReporter,
                null);

            // The action arrays are built once here and the lambdas ignore their argument, so
            // every execution sees the same arrays.
            IPreInstallCustomAction[] preActions = GetPreRepairCustomActions();
            IPostInstallCustomAction[] postActions = GetPostRepairCustomActions();
            _actionExecutor = new CustomAcionExecutor("Repair",
                x => preActions, x => postActions);
        }

        private IPreInstallCustomAction[] GetPreRepairCustomActions()
        {
            // No actions run before the repair.
            return new IPreInstallCustomAction[0];
        }

        private IPostInstallCustomAction[] GetPostRepairCustomActions()
        {
            string defaultInstallFolder = @"C:\Program Files\Dorvato\SylaTix";
            string sylaTixExe = "SylaTix.exe";
            // The autorun entry and the immediate launch target the same executable and default
            // folder, differing only in their command-line switch.
            return new IPostInstallCustomAction[] {new WriteUninstallStringAction(),
                                new AddAutorunAction()
                                {
                                    FileToLaunch = sylaTixExe,
                                    CommandLineArgs = "/autorun",
                                    DefaultInstallFolder = defaultInstallFolder
                                },
                                new ImediatlyLaunchAction()
                                {
                                    FileToLaunch = sylaTixExe,
                                    CommandLineArgs = "/repair",
                                    DefaultInstallFolder = defaultInstallFolder
                                }
                            };
        }

        public InstallationParameters InstallationParameters { get; set; }

        public bool CanRunFlow()
        {
            // Repair is always offered; no precondition is checked.
            return true;
        }


        public async Task<InstallerResult> RunFlowAsync(CancellationToken ct, ITotalProgressReporter<int> progress)
        {
            try
            {
                // ct is also passed to TaskEx.Run, so a token already cancelled stops the work
                // before it starts; inside, it is forwarded to the download, install and post
                // actions.
                return await TaskEx.Run(async () =>
                {
                    _statReporter.ReportStat(Stat.RepairStart);
                    Helpers.Progress.IProgress<int> currentOperationProgress = progress.CurrentOperationProgress;
                    // When a product is found, GetVersionToRepair loads the configuration
                    // manager's cache here, before InitParameters reads a stored path from it; a
                    // null product never reaches that cache because its name is null.
                    Product productToRepair = GetProductToRepair();
                    InitParameters(productToRepair);
                    // Reports 10 once parameters are ready; later progress comes from the hard
                    // remover and installer through the same reporter.
                    currentOperationProgress.Report(10);

                    // The MSI path is settled before the existing data is removed.
                    string filepath = await GetMsiPathToInstall(ct, productToRepair);
                    new SylaTixHardRemover(currentOperationProgress).RemoveData(true);
                    InstallErrorCode errorCode = await _webInstaller.InstallAsync(productToRepair, ct,
                        currentOperationProgress, filepath, InstallationParameters);
                    // The target directory is the stored install folder, or the default
                    // installation path when none was stored.
                    var result = WebInstallResult<Product>.Create(errorCode, filepath, InstallationParameters?.TargetDirectory, productToRepair);

                    // Runs the post actions built in the constructor against this result.
                    _actionExecutor.ExecutePostActions(result, ct);

                    // Records the folder so a later repair, through InitParameters, reinstalls
                    // into the same place.
                    _configurationManager.AddInstalledProductPath(result.Product?.Name, result.InstallFolderPath);

                    _statReporter.ReportStat(Stat.RepairFinish);
                    return InstallerResult.RepairCompleted;

                }, ct).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                // Cancellation is logged and rethrown without the failure statistic.
                _logger.Info("Repair flow was canceled.");
                throw;
            }
            catch (Exception error)
            {
                // Any other exception is logged, reported as RepairFailed and rethrown with its
                // original stack.
                _logger.Error(error, "Repair flow failed.");
                _statReporter.ReportStat(Stat.RepairFailed);
                throw;
            }
        }

        private void InitParameters(Product productToRepair)
        {
            string path = _configurationManager.GetInstalledProductPath(productToRepair?.Name);
            // Example: no stored entry returns an empty string, so the default installation path
            // is used.
            string defaultInstallationPath = string.IsNullOrWhiteSpace(path) ? ApplicationPathes.DefaultInstallationPath : path;
            InstallationParameters = new InstallationParameters(defaultInstallationPath, true);
        }

        /// <summary>
        /// Downloads into the temp folder with 2 attempts, then copies the file into
        /// InstallerDataFolder, overwriting any earlier copy. On failure it uses a local installer
        /// there, trying the 32-bit file before the 64-bit one. If neither exists, the download
        /// error is rethrown; a cancellation is always rethrown.
        /// </summary>
        private async Task<string> GetMsiPathToInstall(CancellationToken ct, Product productToRepair)
        {
            try
            {
                string result = await _webInstaller.DownloadWithFileCheckAndRetryAsync(productToRepair, ct, new Progress(), ApplicationPathes.TempFolder, 2)
                    .ConfigureAwait(false);
                // Keeps the downloaded file name: a download saved as setup.msi in the temp folder
                // is copied to setup.msi in InstallerDataFolder, and that copy, not the temp file,
                // is installed.
                string newPath = Path.Combine(ApplicationPathes.InstallerDataFolder, Path.GetFileName(result));
                File.Copy(result, newPath, true);
                return newPath;
            }
            catch (Exception error) when (!(error is OperationCanceledException))
            {
                // The filter lets cancellation, including TaskCanceledException, pass through;
                // other download or copy failures land here.
                _logger.Error(error, "Failad download msi");
                string msiForInstall = Path.Combine(ApplicationPathes.InstallerDataFolder, "SylaTix32.msi");
                string msiForInstall64 = Path.Combine(ApplicationPathes.InstallerDataFolder, "SylaTix64.msi");
                if (File.Exists(msiForInstall))
                {
                    return msiForInstall;
                }                
                else if (File.Exists(msiForInstall64))
                {
                    return msiForInstall64;
                }
                else
                {
                    throw;
                }
            }
        }

        private Product GetProductToRepair()
        {
            // Matches on the exact name; a bundle without it yields null, and InitParameters then
            // falls back to the default folder.
            Product result = _bundleProvider.GetBundle().Products.FirstOrDefault(x => x.Name == "SylaTix");

            //set right product version for repair
            if (result != null)
            {
                string version = GetVersionToRepair();
                if (!string.IsNullOrEmpty(version))
                {
                    // An empty or failed lookup keeps the bundle's version.
                    result.Version = version;
                }
            }

            return result;
        }

        private string GetVersionToRepair()
        {
            try
            {
                IInstallerConfiguration config = _configurationManager.GetConfigurationInfo();
                Bundle bundle = _bundleProvider.GetBundle();
                // The query identifies the bundle, affiliate, computer and main product taken from
                // the merged configuration.
                Uri uri = new Uri(@"https://api.updates.example/v1/abs/version/info?" +
                           $"bid={bundle.Id}" +
                           $"&affid={config.Affid}" +
                           $"&compid={config.CompId}" +
                           $"&prodID={config.MainProductId}");

                string js = new HttpWebHelper("Installer").GetData(uri.ToString(), false);
                var jdata = JObject.Parse(js);

                // Reads the "Version" field of the "SylaTix32.msi" object. A missing key at either
                // level yields null instead of throwing.
                return jdata?.Value<JObject>("SylaTix32.msi")?.Value<string>("Version");
            }
            catch (Exception e)
            {
                // Any failure, from building the request to parsing the JSON, is logged and
                // returns null, so the repair continues with the bundle's version.
                _logger.Error(e, "Failed parse apdate API response");
                return null;
            }
        }
    }

}
