using Installer.Core.InstallerFlow.Install;
using Installer.Core.XmlContracts.Products;
using Microsoft.Win32;

namespace Installer.Core.XmlContracts.CustomActions.PostInstall
{
    /// <summary>
    /// Starts the product's file with Windows: a value named after the product under the machine's
    /// Run key.
    /// </summary>
    public class AddAutorunAction : LaunchFileActionBase
    {
        public override void Execute(WebInstallResult<Product> installResult)
        {
            using (RegistryKey runKey = Registry.LocalMachine.CreateSubKey(ApplicationPathes.StartupRegistryKey))
            {
                runKey.SetValue(installResult.Product.Name, $"\"{GetFileToLaunchPath(installResult)}\" {CommandLineArgs}");
            }
        }
    }
}
