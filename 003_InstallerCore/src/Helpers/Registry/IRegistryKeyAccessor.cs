/*
 * Handle to one registry key that gives access to its values, deletes the key or copies it to
 * another path.
 */
using Microsoft.Win32;

namespace Installer.Core.Helpers.Registry
{
    public interface IRegistryKeyAccessor
    {
        IRegistryValueAccessor GetValueAccessor(string valueName);
        void DeleteKey();
        void CopyKeyTo(string keyPath);
    }
}
