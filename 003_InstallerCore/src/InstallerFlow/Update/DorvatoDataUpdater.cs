/*
 * Moves installer data from an old folder under CommonApplicationData into
 * ApplicationPathes.InstallerDataFolder, copies the running installer to its expected path and
 * then deletes the old folder. An error copying a single file is logged and that file is skipped.
 * Any other failure is caught by the outer handler and stops the rest of the move, so the old
 * folder can remain. Nothing is thrown to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Installer.Core.Helpers.Log;


namespace Installer.Core.InstallerFlow.Update
{
    public static class DorvatoDataUpdater
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public static void MoveInstallerData()
        {
            try
            {
                var oldInstallerDataPath =
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        "Zenvetia",
                        "InstallerData");

                // When the old folder is absent nothing happens, so calls after a successful move
                // do no work.
                if (Directory.Exists(oldInstallerDataPath))
                {
                    // Lists only top-level files: subfolders are not copied, but the recursive
                    // delete below removes them. The filters test substrings of the full path and
                    // leave out the installer executable and log files.
                    var filesToCopy = Directory.EnumerateFiles(oldInstallerDataPath).Where(x => !x.Contains("installer.exe") && !x.Contains(".log"));
                    Logger.Info("Start copy installer data");
                    foreach (var oldFilePath in filesToCopy)
                    {
                        try
                        {
                            var fileName = Path.GetFileName(oldFilePath);
                            if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(oldFilePath))
                            {
                                var newFilePath = Path.Combine(ApplicationPathes.InstallerDataFolder, fileName);
                                // Overwrite is on, so a file that already exists in the new folder
                                // is replaced by the old copy.
                                File.Copy(oldFilePath, newFilePath, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Error copy file");
                        }
                    }
                    TryCopyInstaller();

                    // Reached only if copying the installer did not throw.
                    Directory.Delete(oldInstallerDataPath, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to copy when update to Dorvato");
            }
        }

        /// <summary>
        /// Returns true only when a copy was made. It returns false when the assembly or its
        /// location is missing, or when the running file already sits at the expected path. The
        /// comparison is an ordinal, case-sensitive match, so the same path written in a different
        /// case counts as different.
        /// </summary>
        private static bool TryCopyInstaller()
        {
            var result = false;
            var curAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            if (curAssembly == null || curAssembly.Location == null)
            {
                Logger.Error("DorvatoDataUpdater.TryCopyInstaller(). Failed to copy when update to Dorvato");
                return result;
            }
            string expectedPath = ApplicationPathes.InstallerExpectedPath;
            if (!curAssembly.Location.Equals(expectedPath))
            {
                // An earlier copy at the expected path is overwritten.
                File.Copy(curAssembly.Location, expectedPath, true);
                result = true;
            }
            return result;
        }
    }
}
