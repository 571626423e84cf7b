/*
 * Reads, writes and deletes one named value of a registry key, serialising calls on the same
 * instance with a lock, and closes the key it was given when disposed.
 */
using System;
using Microsoft.Win32;

namespace Installer.Core.Helpers.Registry
{
    public class RegistryValueAccessor : IRegistryValueAccessor, IDisposable
    {
        private readonly RegistryKey _regKey;
        private readonly string _regValueName;
        private readonly object _sync = new object();

        public RegistryValueAccessor(RegistryKey regKey, string regValue)
        {
            // Requires a non-null key and a non-empty value name.
            if (regKey == null)
                throw new ArgumentNullException(nameof(regKey));

            if (string.IsNullOrEmpty(regValue))
                throw new ArgumentException("Value cannot be null or empty.", nameof(regValue));

            _regKey = regKey;

            _regValueName = regValue;
            
        }

        public RegistryValueAccessor(RegistryKey baseKey, string regKey, string regValue)
        {
            if (baseKey == null)
                throw new ArgumentNullException(nameof(baseKey));

            if (string.IsNullOrEmpty(regKey))
                throw new ArgumentException("Value cannot be null or empty.", nameof(regKey));

            if (string.IsNullOrEmpty(regValue))
                throw new ArgumentException("Value cannot be null or empty.", nameof(regValue));
            throw new NotImplementedException();
        }

        public virtual void Set<T>(T value)
        {
            lock (_sync)
            {
                // Writes through the static Registry API using the key's full name, which creates
                // the key if it is missing; the value kind is inferred from the object.
                Microsoft.Win32.Registry.SetValue(_regKey.Name, _regValueName, value);
            }
        }

        public virtual T Get<T>(T defaultValue = default(T))
        {
            lock (_sync)
            {
                var result = defaultValue;

                // Registry.GetValue gives null when the key is missing and defaultValue when only
                // the value is missing; both cases end as defaultValue.
                var value = Microsoft.Win32.Registry.GetValue(_regKey.Name, _regValueName, defaultValue);

                if (value == null)
                    return result;

                try
                {
                    // Conversion failures also return defaultValue. Example: a stored string 5
                    // read with Get<int>(0) gives 5, while a stored abc gives 0.
                    result = (T) Convert.ChangeType(value, typeof (T));
                }
                catch (Exception)
                {
                    return result;
                }
                return result;
                
            }
        }

        public virtual void DeleteValue()
        {
            lock (_sync)
            {
                // Uses the key handle itself, which must be open for writing;
                // RegistryKey.DeleteValue throws if the value does not exist.
                _regKey.DeleteValue(_regValueName);
            }
        }

        public void Dispose()
        {
            // Closes the key that was passed to the constructor.
            _regKey?.Dispose();
        }
    }
}
