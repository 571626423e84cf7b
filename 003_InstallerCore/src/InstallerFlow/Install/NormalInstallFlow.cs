/*
 * Install flow that hands every product in the bundle on for installation without offering the
 * user a choice. All other behaviour comes from InstallFlowBase, which is built from the three
 * given dependencies.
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
    public class NormalInstallFlow : InstallFlowBase
    {
        /// <summary>
        /// Returns the array it receives, so the selection is exactly the bundle's product list;
        /// the cancellation token is not consulted.
        /// </summary>
        protected override Product[] OfferProductsToUser(Product[] bundleProducts, CancellationToken ct)
        {
            return bundleProducts;
        }

        public NormalInstallFlow(IBundleProvider bundleProvider, IStatReporter stat, IConfigurationManager configurationManager)
            : base(bundleProvider, stat, configurationManager)
        {
        }
    }
}
