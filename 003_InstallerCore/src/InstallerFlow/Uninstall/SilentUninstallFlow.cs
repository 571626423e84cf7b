/*
 * Uninstall flow for one named product, whose ShowUninstallOffer answers true; in the shown code
 * only the class type sets it apart from NormalUninstallFlow.
 */
using System.Management;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Progress;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.InstallerFlow.Uninstall
{
    public class SilentUninstallFlow : UninstallFlowBase
    {
        public SilentUninstallFlow(IBundleProvider bundleProvider, IStatReporter stat, string productName, IInstallingStrategyFactory installingFactory, IConfigurationManager configurationManager)
            : base(bundleProvider, stat, productName, installingFactory, configurationManager)
        { }

        /// <summary>
        /// Supplies a new InstallingStrategyFactory and forwards to the full constructor.
        /// </summary>
        public SilentUninstallFlow(IBundleProvider bundleProvider, IStatReporter stat, string productName, IConfigurationManager configurationManager)
            :this(bundleProvider, stat, productName, new InstallingStrategyFactory(), configurationManager)
        { }

        protected override bool ShowUninstallOffer(Product product)
        {
            return true;
        }
    }
}
