/*
 * Update flow for a named product and target version that adds nothing to ProductUpdateFlowBase,
 * so it uses the default strategy factory, downloader and real file system.
 */
using System;
using Installer.Core.BundleProviders;
using Installer.Core.InstallerConfiguration;
using Installer.Core.StatReporter;

namespace Installer.Core.InstallerFlow.Update
{
    public class SilentProductUpdateFlow : ProductUpdateFlowBase
    {
        public SilentProductUpdateFlow(string productName, Version versionToUpdate, IBundleProvider bundleProvider, IStatReporter statReporter, IConfigurationManager configurationManager)
            : base(productName, versionToUpdate, bundleProvider, statReporter, configurationManager)
        {
        }
    }
}
