/*
 * Typed read, write and delete of one registry value. Get takes a default value, which is
 * default(T) when omitted.
 */
using Microsoft.Win32;

namespace Installer.Core.Helpers.Registry
{
    public interface IRegistryValueAccessor
    {
        T Get<T>(T defaultValue = default(T));
        void Set<T>(T value);
        void DeleteValue();
    }
}
