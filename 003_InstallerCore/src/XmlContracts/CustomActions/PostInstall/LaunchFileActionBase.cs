using System.Xml.Serialization;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.XmlContracts.CustomActions.PostInstall
{
    /// <summary>
    /// An action on a file of the installed product, started with <see cref="CommandLineArgs"/>.
    /// </summary>
    public abstract class LaunchFileActionBase : PostInstallCustomActionBase
    {
        [XmlAttribute]
        public string FileToLaunch { get; set; }

        [XmlAttribute]
        public string CommandLineArgs { get; set; }

        /// <summary>
        /// Used when the install result has no folder.
        /// </summary>
        [XmlAttribute]
        public string DefaultInstallFolder { get; set; }

        protected string GetFileToLaunchPath(WebInstallResult<Product> installResult)
        {
            string folder = string.IsNullOrEmpty(installResult.InstallFolderPath)
                ? DefaultInstallFolder
                : installResult.InstallFolderPath;
            return $"{folder}\\{FileToLaunch}";
        }
    }
}
