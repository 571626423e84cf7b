/*
 * Install flow that installs every bundle product without asking. Both constructors fix the
 * installation parameters to the default installation path with the flag set to true. The shorter
 * constructor leaves the strategy factory, downloader and file system to InstallFlowBase, while
 * the longer one passes them in.
 */
using System.Threading;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.Helpers.FileSystem;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.CustomActions;
using Installer.Core.XmlContracts.Products;


namespace Installer.Core.InstallerFlow.Install
{
    public class SilentInstallFlow : InstallFlowBase
    {
        public SilentInstallFlow(IBundleProvider bundleProvider, IStatReporter stat, IConfigurationManager configurationManager)
            : base(bundleProvider, stat, configurationManager)
        {
            // Runs after the base constructor, so this value replaces anything the base assigned
            // to InstallationParameters.
            InstallationParameters = new InstallationParameters(ApplicationPathes.DefaultInstallationPath, true);
        }

        public SilentInstallFlow(IBundleProvider bundleProvider, IStatReporter stat, IInstallingStrategyFactory installingFactory, IInstallerDownloader downloader, IFileSystem fileSystem, IConfigurationManager configurationManager)
            : base(bundleProvider, stat, installingFactory, downloader, fileSystem, configurationManager)
        {
            InstallationParameters = new InstallationParameters(ApplicationPathes.DefaultInstallationPath, true);
        }

        /// <summary>
        /// Passes the bundle's products through unchanged, as the normal flow does.
        /// </summary>
        protected override Product[] OfferProductsToUser(Product[] bundleProducts, CancellationToken ct)
        {
            return bundleProducts;
        }
    }

}
