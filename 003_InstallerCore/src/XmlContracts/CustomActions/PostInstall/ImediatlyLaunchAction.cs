using System.Diagnostics;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.XmlContracts.CustomActions.PostInstall
{
    /// <summary>
    /// Starts the product's file right away and does not wait for it.
    /// </summary>
    public class ImediatlyLaunchAction : LaunchFileActionBase
    {
        public override void Execute(WebInstallResult<Product> installResult)
        {
            Process.Start(new ProcessStartInfo(GetFileToLaunchPath(installResult), CommandLineArgs) { UseShellExecute = false })?.Dispose();
        }
    }
}
