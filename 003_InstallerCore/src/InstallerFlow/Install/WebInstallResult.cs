/*
 * Holds the outcome of a web install: the error code, the installer path, the target folder and
 * the product. Create checks the arguments and fills the object, and its private setters leave
 * InstallErrorCode as the only property that callers can change afterwards.
 */
using System;
using Installer.Core.InstallingStrategies;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.InstallerFlow.Install
{
    public class WebInstallResult<T>
        where T : ProductBase
    {
        public InstallErrorCode InstallErrorCode { get; set; }
        public string OriginInstallerPath { get; private set; }
        public string InstallFolderPath { get; private set; }
        public T Product { get; private set; }

        public static WebInstallResult<T> Create(InstallErrorCode errorCode, string installerPath, string installFolderPath, T product)
        {
            if (installerPath == null) throw new ArgumentNullException("installerPath");
            // Rejects values cast from integers that match no named member. installFolderPath and
            // product are not checked and may be null.
            if (!Enum.IsDefined(typeof(InstallErrorCode), errorCode)) throw new ArgumentOutOfRangeException("errorCode", "Value should be defined in the InstallErrorCode enum.");
            return new WebInstallResult<T>
                {
                    InstallErrorCode = errorCode,
                    OriginInstallerPath = installerPath,
                    InstallFolderPath = installFolderPath,
                    Product = product
                };
        }
    }
}
