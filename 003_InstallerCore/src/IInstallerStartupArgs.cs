/*
 * Startup arguments: the command line, mode, silent flag, product name, version to update, bundle
 * URI and the TidExt that PPIAffidProvider sends to the partner service.
 */
using System;
using Installer.Core.Helpers;

namespace Installer.Core
{
    public enum InstallerMode
    {
        /// <summary>
        /// Unknown is the first member, so it is the default InstallerMode value.
        /// </summary>
        Unknown,
        Install,
        Uninstall,
        Update,
        HardRemove,
        Repair
    }

    public interface IInstallerStartupArgs
    {
        String CmdArgs { get; }
        InstallerMode InstallerMode { get; }
        Boolean IsSilent { get; }
        String ProductName { get; }
        String VersionToUpdate { get; }
        String BundleUri { get; }
        String TidExt { get; }
    }
}
