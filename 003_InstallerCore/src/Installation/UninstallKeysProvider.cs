/*
 * Finds Windows uninstall registry entries for a product by scanning the HKLM Uninstall key in
 * both the 64-bit and the 32-bit registry views. It returns the full names of the matching
 * subkeys. QueryUninstallKeys opens both base keys and concatenates the per-view results from
 * GetUninstallKeys without removing duplicates.
 */
using System.Collections.Generic;
using Installer.Core.Helpers.Log;
using Microsoft.Win32;
using System;

namespace Installer.Core.Installation
{
    internal class UninstallKeysProvider
    {
        private ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly string _uninstallRegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public IList<string> QueryUninstallKeys(string productName, Maybe<Version> minVersion)
        {
            // On a 32-bit OS the Default view is used, and there it resolves to the same hive as
            // the Registry32 view.
            var x64RegKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default);
            var x32RegKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            var versions = GetUninstallKeys(productName, minVersion, x64RegKey);
            versions.AddRange(GetUninstallKeys(productName, minVersion, x32RegKey));

            x64RegKey.Dispose();
            x32RegKey.Dispose();

            return versions;
        }

        private List<string> GetUninstallKeys(string productName, Maybe<Version> minVersion, RegistryKey baseKey)
        {
            var keys = new List<string>();

            using (var hlmUninstall = baseKey.OpenSubKey(_uninstallRegKey))
            {
                if (hlmUninstall == null)
                {
                    _logger.Warn("Failed to open HKLM uninstall key");
                    return keys;
                }

                foreach (var subkeyName in hlmUninstall.GetSubKeyNames())
                {
                    using (var subkey = hlmUninstall.OpenSubKey(subkeyName))
                    {
                        if (subkey == null)
                        {
                            continue;
                        }
                        // Name matching is a case-sensitive substring test, so an entry is kept
                        // when DisplayName contains productName anywhere.
                        var name = subkey.GetValue("DisplayName") as string;
                        Version.TryParse((subkey.GetValue("DisplayVersion") as string), out var version);

                        if (string.IsNullOrEmpty(name) || !name.Contains(productName))
                        {
                            continue;
                        }

                        // A missing or unparsable DisplayVersion leaves version null, and the
                        // entry is then kept unfiltered. For example, with minVersion 2.0, "1.5"
                        // is skipped and "2.1" is kept, while "5" is also kept because TryParse
                        // needs at least two components.
                        if (minVersion.HasValue && version != null)
                        {
                            if (minVersion.Value <= version)
                            {
                                keys.Add(subkey.Name);
                            }
                        }
                        else
                        {
                            keys.Add(subkey.Name);
                        }
                    }
                }
            }

            return keys;
        }
    }
}
