/*
 * Declares reading of the installer configuration and a record of each product's install folder,
 * which is added, read and removed by product name.
 */
namespace Installer.Core.InstallerConfiguration
{
    public partial interface IConfigurationManager
    {
        IInstallerConfiguration GetConfigurationInfo();
        void AddInstalledProductPath(string productName, string installResultInstallFolderPath);
        string GetInstalledProductPath(string productName);
        void RemoveInstalledProductPath(string productName);
    }
}
