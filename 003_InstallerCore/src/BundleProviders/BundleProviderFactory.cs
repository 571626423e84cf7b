/*
 * Picks where the installer's bundle comes from: a local file, a web URL, or a bundle embedded in
 * the application's resources. The bundle id comes from patch info first. Failing that, in Update
 * and Uninstall modes it comes from what is already on disk, and otherwise from a fixed default. A
 * bundle URI in the startup arguments overrides the id-based CDN URL. When the web bundle loads
 * and no local copy exists, its affid and id are set and it is saved to the expected local path.
 */
using System;
using System.IO;
using System.Linq;
using Installer.Core.Affid;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerPatching;
using Installer.Core.StatReporter;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace Installer.Core.BundleProviders
{
    public class BundleProviderFactory 
    {
        private readonly IInstallerStartupArgs _installerStartupArgs;
        private readonly IInstallerPatchInfo _patchInfo;
        private readonly IStatReporter _statReporter;
        private static ILogger _logger= LogManager.GetCurrentClassLogger();
        static string _defaultBundleId = "500_2000";
        static string _defaultAffid = "eswm_20000000.000000.000000000000.eswm";
        /// <summary>
        /// Only the host is interpolated here. The {0} remains a placeholder that string.Format
        /// fills later, e.g. id 500_2000 gives .../abs/installer/bundles/500_2000.xml.
        /// </summary>
        static string _bundleUriTemplate = $"https://{DomainsAndConstants.CdnDomain}/" + "abs/installer/bundles/{0}.xml";

        public BundleProviderFactory(IInstallerStartupArgs installerStartupArgs, IInstallerPatchInfo patchInfo)
        {
            _installerStartupArgs = installerStartupArgs;
            _patchInfo = patchInfo;
        }

        public IBundleProvider GetBundleProvider()
        {
            _logger.Info($"Try resolve bundle provider with passed bundleId={_patchInfo.BundleId} bundleUri={_installerStartupArgs.BundleUri}");

            // Stays empty in the other modes, so the id then goes straight to the default when
            // patch info has none.
            string currentBundleId = string.Empty;
            if (_installerStartupArgs.InstallerMode == InstallerMode.Update ||
                _installerStartupArgs.InstallerMode == InstallerMode.Uninstall)
            {
                currentBundleId = GetCurrentBundleId();
            }
            // Precedence is patch-info id, then the current on-disk id, then the default.
            // GetCurrentBundleId never returns empty in the shown code, so the default branch is
            // reached only in the other modes.
            var expectBundleId = string.IsNullOrEmpty(_patchInfo.BundleId)
                ? (string.IsNullOrEmpty(currentBundleId) ? _defaultBundleId : currentBundleId)
                : _patchInfo.BundleId;
            var expectBundleUri = string.IsNullOrEmpty(_installerStartupArgs.BundleUri)
                 ?string.Format(_bundleUriTemplate, expectBundleId)
                 :_installerStartupArgs.BundleUri;

            // RelativeOrAbsolute accepts plain relative paths as well as absolute URLs. Only
            // strings that can form neither raise the FormatException.
            if (!Uri.TryCreate(expectBundleUri, UriKind.RelativeOrAbsolute, out Uri bundleUrl))
            {
                throw new FormatException($"Invalid bundle uri format. ActualValue: {expectBundleUri}. Excpected correct uri to file or web resource.");
            }
            
            // Relative paths and file: URIs go to a local provider. Its constructor throws
            // FileNotFoundException when the path does not exist.
            if ((!bundleUrl.IsAbsoluteUri || bundleUrl.IsFile))
            {
                _logger.Info($"Using LocalXmlBundleProvider with bundle path {expectBundleUri}");
                return new LocalXmlBundleProvider(expectBundleUri);
            }

            // Any absolute non-file URI, such as the https CDN URL, reaches this branch.
            if (!bundleUrl.IsFile)
            {
                WebBundleProvider bundleProvider = new WebBundleProvider(expectBundleUri, new HttpWebHelper("Installer"));
                // CanLoadBundle performs the download with its retries and caches the result. The
                // provider returned below therefore already holds the bundle.
                if (bundleProvider.CanLoadBundle)
                {
                    // The download is saved locally only when no local copy exists yet. An
                    // existing file is left unchanged.
                    if (!File.Exists(ApplicationPathes.BundleExpectedPath))
                    {
                        RestoreLocalBundle(bundleProvider, expectBundleId);
                    }
                    _logger.Info($"Using WebBundleProvider with bundle path {expectBundleUri}");
                    return bundleProvider;
                }

                // In Uninstall mode an unreachable web bundle falls back to the saved local copy
                // when one exists, and to the embedded bundle otherwise. Other modes go straight
                // to the embedded bundle below.
                if (_installerStartupArgs.InstallerMode == InstallerMode.Uninstall)
                {
                    if (File.Exists(ApplicationPathes.BundleExpectedPath))
                    {
                        return new LocalXmlBundleProvider(ApplicationPathes.BundleExpectedPath);
                    }

                    return new EmbenedResourceBundleProvider();
                }
            }

            _logger.Info($"Using EmbenedResourceBundleProvider");
            return new EmbenedResourceBundleProvider();
        }

        /// <summary>
        /// Changes the web provider's cached bundle in place, so the provider handed back to the
        /// caller serves the changed bundle too. It sets the affid of the product whose Name equals
        /// the literal, replaces the bundle id with the resolved one, then saves. If no such
        /// product exists, nothing is changed or saved.
        /// </summary>
        private void RestoreLocalBundle(WebBundleProvider webBundle, string bundleId)
        {
            var bundle = webBundle.GetBundle();
            var sylaTix = bundle?.Products?.FirstOrDefault(x => x.Name.Equals("SylaTix"));
            if (sylaTix != null)
            {
                Maybe<string> affidHolder = new AffidFromConfigurationFileProvider().GetAffid();
                var affid = affidHolder.HasValue ? affidHolder.Value : _defaultAffid;
                // An empty value that still counts as present is also replaced by the default
                // affid.
                sylaTix.Affid = !string.IsNullOrEmpty(affid) ? affid : _defaultAffid;
                bundle.Id = bundleId;
                webBundle.SaveBundleTo(ApplicationPathes.BundleExpectedPath);
            }
        }


        /// <summary>
        /// Resolves the id of the currently installed bundle. It tries the local bundle file, then
        /// the BundleId field of the configuration JSON, then patch info, then the default, so the
        /// result is never null or empty.
        /// </summary>
        string GetCurrentBundleId()
        {
            var currentBundleId = GetLocalBundleId();
            if (string.IsNullOrEmpty(currentBundleId))
            {
                currentBundleId = GetInstallConfigBundleId();
            }

            if (string.IsNullOrEmpty(currentBundleId))
            {
                if (!string.IsNullOrEmpty(_patchInfo?.BundleId))
                {
                    currentBundleId = _patchInfo.BundleId;
                }
            }

            if (string.IsNullOrEmpty(currentBundleId))
            {
                currentBundleId = _defaultBundleId;
            }

            return currentBundleId;
        }

        /// <summary>
        /// Any failure reading or parsing the local bundle is logged and treated as no id, so
        /// resolution moves on to the configuration file.
        /// </summary>
        private string GetLocalBundleId()
        {
            string resultId = null;
            try
            {
                string localBundleFile = ApplicationPathes.BundleExpectedPath;
                if (File.Exists(localBundleFile))
                {
                    var localBundlesProvider = new LocalXmlBundleProvider(localBundleFile);
                    resultId = localBundlesProvider.GetBundle().Id;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error get local bundle");
            }
            return resultId;
        }

        private string GetInstallConfigBundleId()
        {
            string resultId = null;
            try
            {
                string installerCurrentConfigFile = ApplicationPathes.InstallerCurrentConfigPath;
                if (File.Exists(installerCurrentConfigFile))
                {
                    var json = File.ReadAllText(installerCurrentConfigFile);
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        // Parse throws when the JSON root is not an object. That exception is
                        // caught below and yields null.
                        var installerCurrentConfigObject = JObject.Parse(json);
                        if (installerCurrentConfigObject != null)
                        {
                            // Value<string> gives null when BundleId is missing, which lets the
                            // caller fall through to the next source.
                            resultId = installerCurrentConfigObject?.Value<string>("BundleId");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error {nameof(GetInstallConfigBundleId)}");
            }
            return resultId;
        }
    }
}
