/*
 * Adds a readable and writable InstallationFolder string to the configuration manager.
 */
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;

namespace Installer.Core.InstallerConfiguration
{
    public partial interface IConfigurationManager
    {
        string InstallationFolder { get; set; }
    }
}
