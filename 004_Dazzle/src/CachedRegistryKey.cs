using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Dazzle
{
    /// <summary>
    /// A registry key, which may be null, whose values are all read when it is wrapped and then
    /// kept.
    /// </summary>
    public sealed class CachedRegistryKey : IDisposable
    {
        RegistryKey key;
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public CachedRegistryKey(RegistryKey key)
        {
            this.key = key;
            if (key != null)
                foreach (string name in key.GetValueNames())
                    values[name] = key.GetValue(name);
        }

        /// <returns>The value's data, or null when the key or the value is missing</returns>
        public object GetValue(string name)
        {
            object value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        public void Dispose()
        {
            if (key != null)
                key.Close();
            key = null;
        }
    }

    public static class ConfigUtils
    {
        /// <summary>
        /// The first key that holds the value wins. "True"/"False" text and DWORD 0/1 are both
        /// read; other data is skipped.
        /// </summary>
        public static bool GetBoolValue(CachedRegistryKey[] keys, string name, bool fallback)
        {
            foreach (object value in Values(keys, name))
            {
                bool b;
                if (value is int)
                    return (int)value != 0;
                if (value is string && bool.TryParse((string)value, out b))
                    return b;
            }
            return fallback;
        }

        public static string GetStringValue(CachedRegistryKey[] keys, string name, string fallback)
        {
            foreach (object value in Values(keys, name))
                if (value is string)
                    return (string)value;
            return fallback;
        }

        /// <summary>
        /// The values of name in key order; null keys and missing values are skipped.
        /// </summary>
        static IEnumerable<object> Values(CachedRegistryKey[] keys, string name)
        {
            foreach (CachedRegistryKey key in keys)
            {
                object value = key == null ? null : key.GetValue(name);
                if (value != null)
                    yield return value;
            }
        }
    }
}
