/*
 * Holds the outcome of a finished installer run: which mode ran and whether a reboot is needed.
 */
namespace Installer.Core.InstallerFlow
{
    public class InstallerResult
    {
        public InstallerMode Mode { get; set; }
        public bool RebootRequired { get; set; }

        /// <summary>
        /// Each static property builds a new instance on every read, so a caller can change the
        /// returned object without affecting others; all five presets report no reboot.
        /// </summary>
        public static InstallerResult UninstallCompleted => new InstallerResult { Mode = InstallerMode.Uninstall, RebootRequired = false };
        public static InstallerResult InstallCompleted => new InstallerResult { Mode = InstallerMode.Install, RebootRequired = false };
        public static InstallerResult UpdateCompleted => new InstallerResult { Mode = InstallerMode.Update, RebootRequired = false };
        public static InstallerResult HardRemoveCompleted => new InstallerResult { Mode = InstallerMode.HardRemove, RebootRequired = false };
        public static InstallerResult RepairCompleted => new InstallerResult { Mode = InstallerMode.Repair, RebootRequired = false };
    }
}
