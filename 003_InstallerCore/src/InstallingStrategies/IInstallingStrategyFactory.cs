/*
 * Picks an InstallingStrategyBase for a product and file path, with separate methods for install,
 * uninstall and update.
 */
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.InstallingStrategies
{
    public interface IInstallingStrategyFactory
    {
        InstallingStrategyBase GetInstallStrategy(ProductBase product, string filePath);
        InstallingStrategyBase GetUninstallStrategy(ProductBase product, string filePath);
        InstallingStrategyBase GetUpdateStrategy(ProductBase product, string filePath);
    }
}
