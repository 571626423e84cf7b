/*
 * Wraps an open registry key and hands out value accessors bound to that key.
 */
using Microsoft.Win32;
using System;

namespace Installer.Core.Helpers.Registry
{
    class RegistryKeyAccessor : IRegistryKeyAccessor
    {
        private readonly RegistryKey _key;

        public RegistryKeyAccessor(RegistryKey key)
        {
            _key = key;
        }

        public IRegistryValueAccessor GetValueAccessor(string valueName)
        {
            // Each call creates a new RegistryValueAccessor on the same key object; a null or
            // empty value name makes its constructor throw ArgumentException.
            return new RegistryValueAccessor(_key, valueName);
        }

        public void DeleteKey()
        {
            throw new NotImplementedException();
        }

        public void CopyKeyTo(string keyPath)
        {

        }
    }
}
