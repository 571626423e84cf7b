/*
 * Keeps the installer's runtime configuration. Fresh values from the affid, patch, bundle and
 * computer-id providers are merged with the installed-product folders and statistics flag stored
 * in a JSON file. The file is saved again whenever a product path is added or removed.
 * GetConfigurationInfo builds the merged object once and caches it in _installerConfiguration. The
 * path methods read and change that cached object in place, so it has to be built before they are
 * used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Installer.Core.Affid;
using Installer.Core.Helpers;
using Installer.Core.Helpers.ComputerId;
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerPatching;
using Installer.Core.XmlContracts;
using Newtonsoft.Json;
using Product = Installer.Core.XmlContracts.Products.Product;

namespace Installer.Core.InstallerConfiguration
{
    public class ConfigurationManager : IConfigurationManager
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IAffidProvider _affidProvider;
        private readonly IInstallerPatchInfo _patchInfo;
        private readonly Bundle _bundle;
        private readonly IComputerIdProvider _compIdProvider;
        private readonly IInstallerStartupArgs _installerArguments;
        /// <summary>
        /// Null until GetConfigurationInfo runs; the product-path methods dereference it.
        /// </summary>
        private IInstallerConfiguration _installerConfiguration;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public ConfigurationManager(IAffidProvider affidProvider, 
            IInstallerPatchInfo patchInfo, 
            Bundle bundle, 
            IComputerIdProvider compIdProvider,
            IInstallerStartupArgs installerArguments)
        {
            if (affidProvider == null)
            {
                throw new ArgumentNullException(nameof(affidProvider));
            }
            if (patchInfo == null)
            {
                throw new ArgumentNullException(nameof(patchInfo));
            }
            if (bundle == null)
            {
                throw new ArgumentNullException(nameof(bundle));
            }
            if (compIdProvider == null)
            {
                throw new ArgumentNullException(nameof(compIdProvider));
            }
            if (installerArguments == null)
            {
                throw new ArgumentNullException(nameof(installerArguments));
            }
            
            _affidProvider = affidProvider;
            _patchInfo = patchInfo;
            _bundle = bundle;
            _compIdProvider = compIdProvider;
            _installerArguments = installerArguments;
        }

        public string InstallationFolder { get; set; }

        /// <summary>
        /// An existing entry for the same product is overwritten rather than duplicated, and the
        /// whole configuration is rewritten to disk on each call.
        /// </summary>
        public void AddInstalledProductPath(string productName, string installResultInstallFolderPath)
        {
            Dictionary<string, string> pathes = _installerConfiguration.InstalledProductPathes;
            if (pathes.ContainsKey(productName))
            {
                pathes[productName] = installResultInstallFolderPath;
            }
            else
            {
                pathes.Add(productName, installResultInstallFolderPath);
            }
            SaveToFile();
        }

        public string GetInstalledProductPath(string productName)
        {
            string path = string.Empty;
            // A null or empty name, or a product with no entry, yields an empty string, which
            // RepairFlow treats as "use the default folder".
            if (!string.IsNullOrEmpty(productName) && _installerConfiguration.InstalledProductPathes.ContainsKey(productName))
            {
                path = _installerConfiguration.InstalledProductPathes[productName];
            }
            return path;
        }

        public void RemoveInstalledProductPath(string productName)
        {
            // Nothing is written to disk when the product had no entry.
            if (_installerConfiguration.InstalledProductPathes.ContainsKey(productName))
            {
                _installerConfiguration.InstalledProductPathes.Remove(productName);
                SaveToFile();
            }
        }


        public IInstallerConfiguration GetConfigurationInfo()
        {
            // The merge, with its file read and provider calls, runs only on the first call; later
            // calls return the same instance even if the file changes.
            return _installerConfiguration ?? (_installerConfiguration = MergeInstallerConfiguration());
        }

        private IInstallerConfiguration MergeInstallerConfiguration()
        {
            // Null when the file is missing, blank or its directory is absent; the
            // null-conditional reads below then fall back to defaults.
            InstallerConfiguration config = ReadConfigurationFromFile();
            // Only the paths and the statistics flag come from the file; the identifiers are
            // always taken from the providers, so values stored by an earlier run are replaced.
            string affid = _affidProvider.GetAffid().Value;
            string bundleId = _bundle.Id;
            string mainProductId = GetMainProductIdFromBundle(_bundle);
            string referalId = _patchInfo.ReferalId;
            string compId = _compIdProvider.GetComputerId();
            Dictionary<string, string> pathes = GetPathsFromConfig(config);
            string trialPolicy = GetTrialPolicyFromBundle(_bundle);
            string defaultBrowser = DefaultBrowserHelper.GetDefaultBrowser();
            // With no readable file, sending statistics defaults to enabled.
            bool sendStatEnabled = config?.SendStatEnabled ?? true;

            Logger.Info($"Merged start info: BundleId:{bundleId} " +
                        $"Affid:{affid} ReferalId:{referalId} MainProductId:{mainProductId}");

            // Throws when the main product id is empty, which happens when the bundle has no
            // critical product.
            return new InstallerConfiguration(affid,
                bundleId,
                referalId,
                mainProductId,
                compId,
                pathes,
                trialPolicy,
                defaultBrowser,
                sendStatEnabled);
        }

        private string GetTrialPolicyFromBundle(Bundle bundle)
        {
            return MainProductFromBundle(bundle)?.TrialPolicy ?? string.Empty;
        }

        private string GetMainProductIdFromBundle(Bundle bundle)
        {
            return MainProductFromBundle(bundle)?.Id ?? string.Empty;
        }

        private Product MainProductFromBundle(Bundle bundle)
        {
            Product result = null;
            try
            {
                // First throws InvalidOperationException when no product is critical, caught
                // below; a null Products list instead yields null. For products [A non-critical, B
                // critical, C critical] the result is B.
                result = bundle.Products?.First(product => product.IsCritical);
            }
            catch (InvalidOperationException)
            {
                Logger.Warn("Bundle contains no critical product. Cannot specify main product.");
            }
            return result;
        }

        private void SaveToFile()
        {
            string srcPath = ApplicationPathes.InstallerCurrentConfigPath;
            // The cached object is written as a whole, replacing the file's previous content.
            string content = Json.Serialize<IInstallerConfiguration>(_installerConfiguration);
            try
            {
                // Environment variables in the configured path are expanded, for example
                // %ProgramData% to its folder; only a missing directory is caught, so other I/O
                // errors reach the caller.
                File.WriteAllText(Environment.ExpandEnvironmentVariables(srcPath), content);
            }
            catch (DirectoryNotFoundException e)
            {
                _logger.Error(e, "Cannot save installer information into file. Directory doesn't exist.");
            }
        }

        private InstallerConfiguration ReadConfigurationFromFile()
        {
            string srcPath = Environment.ExpandEnvironmentVariables(ApplicationPathes.InstallerCurrentConfigPath);
            InstallerConfiguration config = null;
            bool fileExists = File.Exists(srcPath);
            if (fileExists)
            {
                try
                {
                    string content = File.ReadAllText(srcPath);
                    // Whitespace-only content is treated like a missing file and leaves config
                    // null.
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        config = JsonConvert.DeserializeObject<InstallerConfiguration>(content);
                    }
                }
                catch (DirectoryNotFoundException e)
                {
                    _logger.Error(e, "Cannot read installer information from file. Directory doesn't exist.");

                    return config;
                }
            }
            return config;
        }

        private Dictionary<string, string> GetPathsFromConfig(InstallerConfiguration config)
        {
            Dictionary<string, string> pathes = new Dictionary<string, string>();
            // The deserialized dictionary itself is reused, so entries loaded from the file become
            // the live map that AddInstalledProductPath changes.
            if (config?.InstalledProductPathes != null)
            {
                pathes = config.InstalledProductPathes;
            }
            return pathes;
        }
    }
}
