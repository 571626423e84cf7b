using Installer.Core.Helpers;
using Installer.Core.HttpManager;
using Installer.Core.Helpers.Log;
using Installer.Core.ServerConfiguration;

namespace Installer.Core.InstallerConfiguration
{
    public interface IConfigurationManager
    {
        /// <summary>
        /// Folder where products are installed; settable so the chosen location can be stored.
        /// </summary>
        string InstallationFolder { get; set; }
    }
}
