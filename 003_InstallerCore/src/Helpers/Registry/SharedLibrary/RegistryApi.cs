/*
 * Static registry helpers that take a full key path starting with a root name, such as
 * HKEY_CURRENT_USER\Software\App. Each call splits the path into a root key and a subkey path with
 * GetBaseKeyFromKeyName, then opens, creates or deletes that subkey for that one operation only.
 * Every method therefore accepts exactly the root names that GetBaseKeyFromKeyName knows and
 * throws for any other.
 */
using System;
using System.Security;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Installer.Core.Helpers.Registry.SharedLibrary
{
    public static class RegistryApi
    {
        public static void CreateSubKey(string key)
        {
            string subKeyName;
            using (var baseKey = GetBaseKeyFromKeyName(key, out subKeyName))
            {
                // CreateSubKey creates any missing keys along the path, or opens the key if it
                // already exists; the handle is closed at once.
                using (var subKey = baseKey.CreateSubKey(subKeyName))
                {
                }
            }
        }

        public static void DeleteKey(string key)
        {
            string subKeyName;
            using (var baseKey = GetBaseKeyFromKeyName(key, out subKeyName))
            {
                // Opening the key first makes deleting a missing key a no-op; DeleteSubKey throws
                // if the key still has subkeys, which DeleteTree does remove.
                using (var subKey = baseKey.OpenSubKey(subKeyName, false))
                {
                    if (subKey != null)
                    {
                        baseKey.DeleteSubKey(subKeyName);
                    }
                }
            }
        }

        /// <summary>
        /// function to set registry key values
        /// </summary>
        /// <param name="key">key name</param>
        /// <param name="valueName">value name</param>
        /// <param name="value">vaue</param>
        public static void SetValue(string key, string valueName, object value)
        {
            string subKeyName;
            using (var baseKey = GetBaseKeyFromKeyName(key, out subKeyName))
            {
                // Creates the key path if it is missing before writing; the value kind is inferred
                // from the object's type, for example an int becomes a DWORD and a string a plain
                // string value.
                using (var subKey = baseKey.CreateSubKey(subKeyName))
                {
                    if (subKey == null) return;
                    subKey.SetValue(valueName, value);
                }
            }
        }

        /// <summary>
        /// function to delete a registry key value
        /// </summary>
        /// <param name="key">key name</param>
        /// <param name="valueName">value name</param>
        public static void DeleteValue(string key, string valueName)
        {
            string subKeyName;
            using (var baseKey = GetBaseKeyFromKeyName(key, out subKeyName))
            {
                // A missing key returns without error, but a missing value makes DeleteValue
                // throw.
                using (var subKey = baseKey.OpenSubKey(subKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue))
                {
                    if (subKey == null) return;
                    subKey.DeleteValue(valueName);
                }
            }
        }

        /// <summary>
        /// function to delete registry key values and subkeys
        /// </summary>
        /// <param name="key">key name</param>
        public static void DeleteTree(string key)
        {
            string subKeyName;
            using (var baseKey = GetBaseKeyFromKeyName(key, out subKeyName))
            {
                // Removes the key with all its values and subkeys; DeleteSubKeyTree throws when
                // the key does not exist.
                baseKey.DeleteSubKeyTree(subKeyName);
            }
        }

        /// <summary>
        /// function to get registry key values
        /// </summary>
        /// <param name="key">key name</param>
        /// <param name="valueName">value name</param>
        public static object GetValue(string key, string valueName)
        {
            string subKeyName;
            using (var baseKey = GetBaseKeyFromKeyName(key, out subKeyName))
            {
                // Opened read-only; a missing key gives null.
                using (var subKey = baseKey.OpenSubKey(subKeyName))
                {
                    // A missing value also gives null, and expandable strings come back with their
                    // environment variables expanded.
                    return subKey?.GetValue(valueName);
                }
            }
        }
        
        /// <summary>
        /// returns the base key from the key full path name
        /// </summary>
        /// <param name="keyName">full name of the registry key</param>
        /// <param name="subKeyName">subkey name</param>
        [SecurityCritical]
        private static RegistryKey GetBaseKeyFromKeyName(string keyName, out string subKeyName)
        {
            if (keyName == null)
            {
                throw new ArgumentNullException(nameof(keyName));
            }
            // Group 1 is the root name made of word characters, group 2 a single or doubled
            // backslash, and group 3 the rest. Example: HKEY_LOCAL_MACHINE\SOFTWARE\App splits
            // into HKEY_LOCAL_MACHINE and SOFTWARE\App.
            var r = new Regex("(\\w*)(\\\\\\\\|\\\\)(.*)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
            // A path without any backslash does not match and is rejected with ArgumentException.
            if (!r.IsMatch(keyName))
            {
                throw new ArgumentException("Invalid registry key format.", nameof(keyName));
            }
            var m = r.Match(keyName);
            var keyNameGrp = m.Groups[1].Value;
            subKeyName = m.Groups[3].Value;
            RegistryKey retKey;

            // The root name is compared case-sensitively, and only the full names listed here are
            // accepted; short forms such as HKCU are not.
            switch (keyNameGrp)
            {
                case "HKEY_CURRENT_USER":
                    retKey = Microsoft.Win32.Registry.CurrentUser;
                    break;
                case "HKEY_LOCAL_MACHINE":
                    retKey = Microsoft.Win32.Registry.LocalMachine;
                    break;
                case "HKEY_CLASSES_ROOT":
                    retKey = Microsoft.Win32.Registry.ClassesRoot;
                    break;
                case "HKEY_USERS":
                    retKey = Microsoft.Win32.Registry.Users;
                    break;
                case "HKEY_PERFORMANCE_DATA":
                    retKey = Microsoft.Win32.Registry.PerformanceData;
                    break;
                case "HKEY_CURRENT_CONFIG":
                    retKey = Microsoft.Win32.Registry.CurrentConfig;
                    break;
                case "HKEY_DYN_DATA":
                    throw new NotImplementedException();
                default:
                    throw new NotImplementedException();
            }
            return retKey;
        }
    }
}
