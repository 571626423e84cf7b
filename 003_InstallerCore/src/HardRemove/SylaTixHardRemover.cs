/*
 * Removes an installed product by force. It stops its client and service processes and finds its
 * MSI packages by their shell Subject and Author properties. It then queries those packages for
 * component ids, upgrade codes and product codes, which drive ComponentRemover's registry cleanup.
 * The component ids also lead to install folders through the per-machine component registry.
 * RemoveData fixes the order: stop processes, gather data, clean the registry, then delete
 * folders, reporting fixed progress percentages from 10 to 45.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CLI;
using Installer.Core.Helpers.Progress;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Shell;

namespace Installer.Core.HardRemove
{

    class SylaTixHardRemover
    {
        private readonly Helpers.Progress.IProgress<int> _progress;
        private readonly SylaTixProcessManager _processManager;
        private readonly ComponentRemover _componentRemover;
        private readonly Helpers.Log.ILogger _logger;

        /// <summary>
        /// Windows directory from the windir variable. It is used to find the Installer cache and
        /// to skip component paths inside Windows.
        /// </summary>
        private string _winDir;

        private List<string> _msiPathes = new List<string>();
        /// <summary>
        /// _foldersToRemove only grows, across calls, while PrepareDataToRemove replaces the other
        /// collections each time.
        /// </summary>
        private HashSet<string> _foldersToRemove = new HashSet<string>();
        private HashSet<string> _componentRegistryKeys = new HashSet<string>();
        private HashSet<string> _upgradeCodes = new HashSet<string>();
        private HashSet<string> _productCodes = new HashSet<string>();
        /// <summary>
        /// _productCodes keeps the raw GUID text that matches Uninstall subkey names.
        /// _registryProductCodes holds the RegistryGuidConverter form used under the Installer
        /// Products keys.
        /// </summary>
        private HashSet<string> _registryProductCodes = new HashSet<string>();
        private string _dorvatoDataFolder = @"C:\ProgramData\Dorvato";

        public SylaTixHardRemover(Helpers.Progress.IProgress<int> progress)
        {
            _progress = progress;
            _logger = Helpers.Log.LogManager.GetCurrentClassLogger();
            _processManager = new SylaTixProcessManager();
            _componentRemover = new ComponentRemover();
            _winDir = Environment.GetEnvironmentVariable("windir");
        }

        /// <summary>
        /// With backUpProgramDataFolder set, settings.db is copied to settings_old.db and every
        /// queued path starting with the data folder is kept, so the backup survives. Otherwise the
        /// data folder is deleted with the rest.
        /// </summary>
        public void RemoveData(bool backUpProgramDataFolder = false)
        {
            StopProcesses();
            PrepareDataToRemove();
            _componentRemover.RemoveUninstallKeys(_productCodes);
            _progress?.Report(28);
            _componentRemover.RemoveComponemtsKeys(_componentRegistryKeys);
            _progress?.Report(30);
            _componentRemover.RemoveUpgradeCodeKeys(_upgradeCodes);
            _progress?.Report(32);
            _componentRemover.RemoveProductsKeys(_registryProductCodes);
            _progress?.Report(34);
            _componentRemover.RemoveAdditionalKeys();
            _progress?.Report(36);
            IEnumerable<string> foldersToRemove = _foldersToRemove;
            if (backUpProgramDataFolder)
            {
                BackupSettings();
                _progress?.Report(38);
                // This is a deferred query, so the filter runs when RemoveFolders enumerates it.
                foldersToRemove = _foldersToRemove.Where(x => !x.StartsWith(_dorvatoDataFolder, StringComparison.OrdinalIgnoreCase));
                _progress?.Report(40);
            }

            _componentRemover.RemoveFolders(foldersToRemove);
            _progress?.Report(45);
        }

        /// <summary>
        /// The stop calls return directory paths, which are queued for deletion. A null return is
        /// skipped later because Directory.Exists is false for null.
        /// </summary>
        private void StopProcesses()
        {
            _progress?.Report(10);
            var clientDirectoryInfo = _processManager.StopClient();
            _progress?.Report(12);
            var serviceDirectoryInfo = _processManager.StopService();
            _progress?.Report(14);
            _foldersToRemove.Add(serviceDirectoryInfo);
            _foldersToRemove.Add(clientDirectoryInfo);
        }

        private void PrepareDataToRemove()
        {
            _logger.Info(nameof(PrepareDataToRemove));
            _msiPathes = GetMsiPathes();
            _progress?.Report(16);
            // true converts each component GUID to the registry subkey form, so it can match names
            // under the Components key.
            _componentRegistryKeys = GetRegistryKeys("SELECT ComponentId FROM Component", true);
            _progress?.Report(18);
            foreach (var folder in GetFoldersToRemove(_componentRegistryKeys))
            {
                _foldersToRemove.Add(folder);
            }
            // The data folder is always queued. RemoveData may filter it back out when a backup is
            // requested.
            _foldersToRemove.Add(_dorvatoDataFolder);
            _progress?.Report(20);
            _upgradeCodes = GetRegistryKeys("SELECT Value FROM Property where Property='UpgradeCode'", true);
            _progress?.Report(22);
            // Product codes are read twice: raw for Uninstall subkey names, and converted for the
            // Installer Products keys.
            _productCodes = GetRegistryKeys("SELECT Value FROM Property where Property='ProductCode'", false);
            _progress?.Report(24);
            _registryProductCodes = GetRegistryKeys("SELECT Value FROM Property where Property='ProductCode'", true);
            _progress?.Report(26);
        }

        /// <summary>
        /// Reads each component's per-machine key, whose values hold installed paths. Each rooted
        /// path outside the Windows directory adds its parent, e.g. C:\Program
        /// Files\App\bin\app.exe adds C:\Program Files\App\bin. Any exception ends the scan and
        /// returns what was gathered so far.
        /// </summary>
        private HashSet<string> GetFoldersToRemove(HashSet<string> componentRegistryKeys)
        {
            HashSet<string> foldersToRemove = new HashSet<string>();

            try
            {
                string componentRegistry =
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components";

                using (RegistryKey componentRegistryKey = Registry.LocalMachine.OpenSubKey(componentRegistry))
                {
                    foreach (string componentKey in componentRegistryKeys)
                    {
                        using RegistryKey productComponentKey = componentRegistryKey?.OpenSubKey(componentKey);
                        string[] componentValueNames = productComponentKey?.GetValueNames();
                        if (componentValueNames == null || componentValueNames.Length == 0)
                            continue;
                        foreach (string componentValueName in componentValueNames)
                        {
                            string componentPath = productComponentKey.GetValue(componentValueName)?.ToString();
                            if (string.IsNullOrWhiteSpace(componentPath)
                            ) continue;
                            // Skips paths under the Windows directory, so folders there are not
                            // queued for deletion.
                            if (componentPath.StartsWith(_winDir, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            if (Path.IsPathRooted(componentPath))
                            {
                                foldersToRemove.Add(Path.GetDirectoryName(componentPath));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error GetFoldersToRemove");
            }
            return foldersToRemove;
        }

        private void BackupSettings()
        {
            try
            {
                string sylaTixDataFolder = Path.Combine(_dorvatoDataFolder, "SylaTix");
                // Copy overwrites any earlier settings_old.db. A failure such as a missing
                // settings.db is logged and the removal continues.
                File.Copy(Path.Combine(sylaTixDataFolder, "settings.db"), Path.Combine(sylaTixDataFolder, "settings_old.db"), true);
                Console.WriteLine("Backuping settings Done");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error backup settings");
            }
        }

        /// <summary>
        /// Runs the query against every found MSI and keeps distinct values. A value that is not a
        /// GUID makes new Guid throw when conversion is requested, which ends collection with the
        /// keys gathered so far.
        /// </summary>
        private HashSet<string> GetRegistryKeys(string sql, bool needConvertToRegistryFormat)
        {
            HashSet<string> keysResult = new HashSet<string>();
            IList queryResult = new List<string>();
            try
            {
                queryResult = QueryToMsi(sql);

                foreach (string result in queryResult)
                {
                    var key = needConvertToRegistryFormat?
                        RegistryGuidConverter.ConvertToRegistryFormat(new Guid(result)).ToUpper():
                        result;
                    if (!keysResult.Contains(key))
                    {
                        keysResult.Add(key);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error registry keys");
            }
            return keysResult;
        }

        /// <summary>
        /// Opens each package database and appends every query result as text. An error in one
        /// package ends the loop, so later packages are not queried.
        /// </summary>
        private IList QueryToMsi(string sql)
        {
            var queryResult = new List<string>();
            try
            {
                foreach (var msiPath in _msiPathes)
                {
                    using (var datasource = new Database(msiPath, DatabaseOpenMode.Direct))
                    {
                        foreach (var result in datasource.ExecuteQuery(sql))
                        {
                            queryResult.Add(result.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error registry keys");
            }
            return queryResult;
        }

        /// <summary>
        /// Scans the Windows Installer cache folder first, then the installer's own data folder.
        /// The results are joined without removing duplicates.
        /// </summary>
        private List<string> GetMsiPathes()
        {
            var msiPathes = GetMsiPathes(Path.Combine(_winDir, "Installer"));
            msiPathes.AddRange(GetMsiPathes(ApplicationPathes.InstallerDataFolder));
            return msiPathes;
        }

        /// <summary>
        /// Reads shell properties of each file directly in the folder, not in subfolders. A file
        /// qualifies when its Subject equals the literal name and its Author contains either of the
        /// two literals. A null Author or an unreadable file throws inside the per-file try, and
        /// that file is skipped.
        /// </summary>
        private List<string> GetMsiPathes(string path)
        {
            var resultMsiPathes = new List<string>();
            try
            {
                string[] files = Directory.EnumerateFiles(path).ToArray();
                foreach (string file in files)
                {
                    try
                    {
                        using var msi = ShellFile.FromFilePath(file);
                        var subject = msi.Properties.System.Subject.Value;
                        if (subject != null && subject.Equals("SylaTix"))
                        {
                            var author = msi.Properties.System.Author.Value;
                            if (author.Contains("Dorvato") || author.Contains("Zenvetia"))
                            {
                                resultMsiPathes.Add(file);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"Error GetMsiPath: {file}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error GetMsiPathes");
            }
            return resultMsiPathes;
        }
    }
}
