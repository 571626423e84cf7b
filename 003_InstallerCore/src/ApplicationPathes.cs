/*
 * Builds the installer's folder and file paths from the manufacturer name and creates the two
 * working folders. CreateRequiredFolders makes the temp folder and the shared installer-data
 * folder, applies an access list to each, and then calls the updater's MoveInstallerData step,
 * after both folders exist. Most path properties are recomputed on every read.
 * DefaultInstallationPath is the exception: it is computed once when the type is initialized.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerFlow.Update;

namespace Installer.Core
{
    public static class ApplicationPathes
    {
        private static ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The temp, data and default installation paths below each embed this value as a folder
        /// name, so changing it moves all of them.
        /// </summary>
        public static readonly string Manufacture = "Dorvato";

        public static void CreateRequiredFolders()
        {
            // The temp folder gets the default Modify rights for authenticated users, while the
            // data folder gets only ReadAndExecute; local system and administrators get Modify on
            // both.
            Directory.CreateDirectory(TempFolder);
            SetDirectoryAccess(TempFolder);

            Directory.CreateDirectory(InstallerDataFolder);
            SetDirectoryAccess(InstallerDataFolder, FileSystemRights.ReadAndExecute);

            DorvatoDataUpdater.MoveInstallerData();
        }

        private static void SetDirectoryAccess(string folder)
        {
            SetDirectoryAccess(folder, FileSystemRights.Modify);
        }

        /// <summary>
        /// Adds three Allow rules that files and subfolders inherit, then writes them back in one
        /// call. Any failure, including reading the current list, is logged and swallowed, so
        /// CreateRequiredFolders still carries on.
        /// </summary>
        private static void SetDirectoryAccess(string folder, FileSystemRights authenticatedUsersRights)
        {
            try
            {
                var security = Directory.GetAccessControl(folder);

                // Give authenticated users the requested access
                security.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                    authenticatedUsersRights, InheritanceFlags.ObjectInherit |
                    InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                // Give local system modify access
                security.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                    FileSystemRights.Modify, InheritanceFlags.ObjectInherit |
                    InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                // Give administrators modify access
                security.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                    FileSystemRights.Modify, InheritanceFlags.ObjectInherit |
                    InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                // The rules added above only take effect once the updated security object is
                // written back here.
                Directory.SetAccessControl(folder, security);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to set permision for folder {folder}");
            }
        }

        /// <summary>
        /// GetTempPath already ends with a directory separator, which is why the name is appended
        /// with no backslash.
        /// </summary>
        public static string TempFolder => $"{Path.GetTempPath()}{Manufacture}";
        public static string InstallerDataFolder
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                return $"{folder}\\{Manufacture}\\InstallerData";
            }
        }

        /// <summary>
        /// On 32-bit Windows, ProgramFilesX86 resolves to the regular Program Files folder.
        /// </summary>
        public static string DefaultInstallationPath { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Manufacture, "SylaTix");

        /// <summary>
        /// This is a subkey path only and carries no hive.
        /// </summary>
        public static string StartupRegistryKey => "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        /// <summary>
        /// These three file paths sit under InstallerDataFolder, so they follow it if it changes.
        /// </summary>
        public static string InstallerExpectedPath => $"{InstallerDataFolder}\\installer.exe";
        public static string InstallerCurrentConfigPath => $"{InstallerDataFolder}\\current_install.config";
        public static string BundleExpectedPath => $"{InstallerDataFolder}\\bundle.xml";
    }
}
