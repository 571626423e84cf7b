/*
 * Uninstall flow for one named product, whose ShowUninstallOffer answers true; everything else
 * comes from UninstallFlowBase.
 */
using Installer.Core.BundleProviders;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.Products;


namespace Installer.Core.InstallerFlow.Uninstall
{
    public class ForceUninstallFlow : UninstallFlowBase
    {
        public ForceUninstallFlow(IBundleProvider bundleProvider, IStatReporter stat, string productName, IInstallingStrategyFactory installingFactory, IConfigurationManager configurationManager)
            : base(bundleProvider, stat, productName, installingFactory, configurationManager)
        { }

        /// <summary>
        /// Supplies a new InstallingStrategyFactory and forwards to the full constructor.
        /// </summary>
        public ForceUninstallFlow(IBundleProvider bundleProvider, IStatReporter stat, string productName, IConfigurationManager configurationManager)
            :this(bundleProvider, stat, productName, new InstallingStrategyFactory(), configurationManager)
        { }

        /// <summary>
        /// Returns true for every product and ignores its argument.
        /// </summary>
        protected override bool ShowUninstallOffer(Product product)
        {
            return true;
        }
    }
}
