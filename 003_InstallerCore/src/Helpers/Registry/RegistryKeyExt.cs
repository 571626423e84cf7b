/*
 * Recursively copies all values and subkeys of one registry key into another, writable key.
 */
using Microsoft.Win32;

namespace Installer.Core.Helpers.Registry
{
    public static class RegistryKeyExt
    {
        public static void CopyTo(this RegistryKey src, RegistryKey dst)
        {
            foreach (var name in src.GetValueNames())
            {
                // Values keep their registry kind and are read unexpanded, so %VAR% text in
                // expandable strings is copied as is; values with the same name in the destination
                // are overwritten.
                dst.SetValue(name, src.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), src.GetValueKind(name));
            }

            foreach (var subname in src.GetSubKeyNames())
            {
                // Source subkeys are opened read-only; CreateSubKey opens the destination subkey
                // if it already exists, and both are closed after the recursive copy.
                using (RegistryKey sub = src.OpenSubKey(subname, false))
                using (RegistryKey dsub = dst.CreateSubKey(subname))
                {
                    CopyTo(sub, dsub);
                }
            }
        }
    }
}
