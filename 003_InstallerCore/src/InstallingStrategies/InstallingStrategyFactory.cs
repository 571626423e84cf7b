using System;
using System.IO;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.InstallingStrategies
{
    /// <summary>
    /// An .msi runs through msiexec (/i to install or update, /x to uninstall); any other file runs
    /// itself. Each operation uses the product's own command for it.
    /// </summary>
    public class InstallingStrategyFactory : IInstallingStrategyFactory
    {
        public InstallingStrategyBase GetInstallStrategy(ProductBase product, string filePath)
        {
            return Create(filePath, "/i", product.InstallCommand);
        }

        public InstallingStrategyBase GetUninstallStrategy(ProductBase product, string filePath)
        {
            return Create(filePath, "/x", product.UninstallCommand);
        }

        public InstallingStrategyBase GetUpdateStrategy(ProductBase product, string filePath)
        {
            return Create(filePath, "/i", product.UpdateCommand);
        }

        private static InstallingStrategyBase Create(string filePath, string msiexecAction, string command)
        {
            if (string.Equals(Path.GetExtension(filePath), ".msi", StringComparison.OrdinalIgnoreCase))
            {
                return new MsiInstallingStrategy(filePath, msiexecAction, command);
            }
            return new ExeInstallingStrategy(filePath, command);
        }
    }
}
