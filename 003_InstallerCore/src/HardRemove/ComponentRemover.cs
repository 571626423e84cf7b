/*
 * Deletes registry entries and folders left by an installed product. Each Remove*Keys method opens
 * fixed registry roots for writing and deletes every direct subkey whose name is in the caller's
 * set, ignoring case. RemoveAdditionalKeys removes a few fixed keys and one autorun value.
 * Failures are logged and swallowed per root, per action or per folder, so one failure does not
 * stop the remaining deletions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Installer.Core.HardRemove
{
    class ComponentRemover
    {
        private readonly string _uninstallRegistryKey;
        private readonly string _upgradeCodesRegistryKeys;
        private readonly string _componentsRegistryKeys;
        private readonly string _wow3264UninstallRegistryKey;
        private readonly string _productRegistryKey;
        private readonly string _productClassesRootRegistryKey;
        private readonly string _software;
        private readonly string _defaultSoftware;
        private readonly string _runRegistryKey;
        private readonly Helpers.Log.ILogger _logger = Helpers.Log.LogManager.GetCurrentClassLogger();
        public ComponentRemover()
        {
            // Paths are relative to the hive each method opens. The Uninstall paths are used under
            // HKLM, and the plain one also under HKCU. The Installer paths are used under HKCR,
            // the S-1-5-18 (LocalSystem) UserData paths under HKLM, and the .DEFAULT path under
            // HKU.
            _uninstallRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            _wow3264UninstallRegistryKey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            _upgradeCodesRegistryKeys = @"Installer\UpgradeCodes";
            _componentsRegistryKeys = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components";
            _productRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";
            _productClassesRootRegistryKey = @"Installer\Products";
            _software = @"SOFTWARE";
            _defaultSoftware = @".DEFAULT\Software";
            _runRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        }

        #region Registry

        /// <summary>
        /// Entries must be in the same text form as the subkey names under
        /// HKCR\Installer\UpgradeCodes to match.
        /// </summary>
        public void RemoveUpgradeCodeKeys(HashSet<string> componentRegistryKeys)
        {
            using (RegistryKey upgradeCodesRegistryKey = Registry.ClassesRoot.OpenSubKey(_upgradeCodesRegistryKeys, true))
            {
                RemoveRegistryKeys(componentRegistryKeys, upgradeCodesRegistryKey);
            }
        }

        /// <summary>
        /// Removes matching product entries from the per-machine UserData store and from
        /// HKCR\Installer\Products. Each root is handled on its own.
        /// </summary>
        public void RemoveProductsKeys(HashSet<string> componentRegistryKeys)
        {
            _logger.Info(nameof(RemoveProductsKeys));
            using (
                RegistryKey productsRegistryKey = Registry.LocalMachine.OpenSubKey(_productRegistryKey, true)
                )
            {
                RemoveRegistryKeys(componentRegistryKeys, productsRegistryKey);
            }
            using (RegistryKey productClassesRootRegistryKey = Registry.ClassesRoot.OpenSubKey(_productClassesRootRegistryKey, true))
            {
                RemoveRegistryKeys(componentRegistryKeys, productClassesRootRegistryKey);
            }
        }

        public void RemoveComponemtsKeys(HashSet<string> componentRegistryKeys)
        {
            _logger.Info(nameof(RemoveComponemtsKeys));
            using (RegistryKey componentsRegistryKey = Registry.LocalMachine.OpenSubKey(_componentsRegistryKeys, true))
            {
                RemoveRegistryKeys(componentRegistryKeys, componentsRegistryKey);
            }
        }

        /// <summary>
        /// Checks the native Uninstall key, its WOW6432Node counterpart for 32-bit entries, and the
        /// current user's Uninstall key, so an entry is removed from whichever of them holds it.
        /// </summary>
        public void RemoveUninstallKeys(HashSet<string> uninstallRegistryKeys)
        {
            _logger.Info(nameof(RemoveUninstallKeys));
            using (RegistryKey uninstallSubKey = Registry.LocalMachine.OpenSubKey(_uninstallRegistryKey, true))
            {
                RemoveRegistryKeys(uninstallRegistryKeys, uninstallSubKey);
            }
            using (RegistryKey uninstall3264SubKey = Registry.LocalMachine.OpenSubKey(_wow3264UninstallRegistryKey, true))
            {
                RemoveRegistryKeys(uninstallRegistryKeys, uninstall3264SubKey);
            }
            using (RegistryKey currentUserKey = Registry.CurrentUser.OpenSubKey(_uninstallRegistryKey, true))
            {
                RemoveRegistryKeys(uninstallRegistryKeys, currentUserKey);
            }
        }

        /// <summary>
        /// Each step runs in its own try, so a missing or locked key in one hive does not skip the
        /// others.
        /// </summary>
        public void RemoveAdditionalKeys()
        {
            _logger.Info(nameof(RemoveAdditionalKeys));
            ExecuteInTry(HKCU_RemoveSylaTixSubKey);
            ExecuteInTry(HKLM_RemoveSylaTixAutorunKey);
            ExecuteInTry(HKU_RemoveSylaTixSubKey);
        }

        #endregion

        public void RemoveFolders(IEnumerable<string> foldersToRemove)
        {
            _logger.Info(nameof(RemoveFolders));
            // Directory.Delete with true removes the contents recursively. Folders that do not
            // exist are skipped silently, and errors are logged per folder.
            foreach (string folder in foldersToRemove)
            {
                try
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                        _logger.Info($"Delete folder {folder}");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Error remove folder: {folder}");
                }
            }
        }


        #region Private

        /// <summary>
        /// A null key, which is what OpenSubKey returns for a missing path, does nothing. A match
        /// deletes the whole subtree, e.g. set entry "abc" removes subkey "ABC" and everything
        /// under it. An exception stops this root, so later matches under it stay in place.
        /// </summary>
        private void RemoveRegistryKeys(HashSet<string> uninstallRegistryKeys, RegistryKey key)
        {
            try
            {
                using (key)
                {
                    string[] subKeysToRemove = key?.GetSubKeyNames();
                    if (subKeysToRemove != null)
                    {
                        foreach (string subKey in subKeysToRemove)
                        {
                            // This is LINQ's Contains with a comparer, a linear scan that ignores
                            // the set's own comparer. Case differences therefore still match.
                            if (uninstallRegistryKeys.Contains(subKey, StringComparer.OrdinalIgnoreCase))
                            {
                                key.DeleteSubKeyTree(subKey);
                                _logger.Info($"Remove registry key:{key.Name} {subKey}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, @"Error remove keys");
            }
        }

        private void ExecuteInTry(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private void HKCU_RemoveSylaTixSubKey()
        {
            using (RegistryKey environmentKey =
            Registry.CurrentUser.OpenSubKey(_software, true)
            )
            {
                // Comparing with true turns the null from the ?. chain into false when the key is
                // absent.
                if (environmentKey?.GetSubKeyNames().Contains("Dorvato") == true)
                {
                    environmentKey?.DeleteSubKeyTree("Dorvato");
                }
            }
        }

        private void HKLM_RemoveSylaTixAutorunKey()
        {
            using (RegistryKey runRegistry =
                Registry.LocalMachine.OpenSubKey(_runRegistryKey, true))
            {
                // Deletes only the named value under the machine Run key and leaves other autorun
                // entries intact.
                if (runRegistry?.GetValueNames().Contains("SylaTix") == true)
                {
                    runRegistry?.DeleteValue("SylaTix");
                }
            }
        }

        /// <summary>
        /// Does the same removal as the current-user version, applied to the .DEFAULT profile under
        /// HKEY_USERS.
        /// </summary>
        private void HKU_RemoveSylaTixSubKey()
        {
            using (
                RegistryKey environmentKey = Registry.Users.OpenSubKey(_defaultSoftware, true)
                )
            {
                if (environmentKey?.GetSubKeyNames().Contains("Dorvato") == true)
                {
                    environmentKey?.DeleteSubKeyTree("Dorvato");
                }
            }
        }

        #endregion
    }
}
