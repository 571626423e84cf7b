using System;
using Installer.Core.Helpers.Registry.SharedLibrary;
using Installer.Core.Installation;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.XmlContracts.CustomActions.PostInstall
{
    /// <summary>
    /// Points the UninstallString of the product's uninstall keys at the kept installer, so that
    /// Windows' own uninstall runs this installer.
    /// </summary>
    public class WriteUninstallStringAction : PostInstallCustomActionBase
    {
        public override void Execute(WebInstallResult<Product> installResult)
        {
            string productName = installResult.Product.Name;
            string uninstallString = $"\"{ApplicationPathes.InstallerExpectedPath}\" -uninstall -product {productName}";
            foreach (string key in new UninstallKeysProvider().QueryUninstallKeys(productName, Maybe<Version>.Empty))
            {
                RegistryApi.SetValue(key, "UninstallString", uninstallString);
            }
        }
    }
}
