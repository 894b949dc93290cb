using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Torritix.Client.Framework.Common;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    /// Configuration kept in registry keys named by their full names (HKEY_LOCAL_MACHINE\...).
    /// </summary>
    public interface IConfigurationManager
    {
        bool ExistsKey(string key);

        void CreateKey(string key);

        string[] GetValueNames(string key);

        /// <summary>The value, or the default when the key or the value is missing.</summary>
        object GetValue(string key, string valueName, object defaultValue);

        void SetValue(string key, string valueName, object value);

        void DeleteValue(string key, string valueName);

        /// <summary>
        /// Calls back (key, value name, new value or null when deleted) on each change of the value,
        /// or of any value of the key when the name is null, until the result is disposed.
        /// </summary>
        IDisposable Watch(string key, string valueName, Action<string, string, object> onChanged);
    }

    public sealed class ConfigurationManager : IConfigurationManager
    {
        /// <summary>How often a watch reads the key again.</summary>
        private static readonly TimeSpan WatchInterval = TimeSpan.FromSeconds(1);

        public bool ExistsKey(string key)
        {
            using (RegistryKey opened = Open(key))
            {
                return opened != null;
            }
        }

        public void CreateKey(string key)
        {
            string name = Normalize(key);
            int separator = name.IndexOf('\\');
            // The hive is one of the registry's shared root keys: not disposed.
            RegistryHelper.OpenRegistryKeyFromFullName(name.Substring(0, separator)).CreateSubKey(name.Substring(separator + 1))?.Dispose();
        }

        public string[] GetValueNames(string key)
        {
            using (RegistryKey opened = Open(key))
            {
                return opened?.GetValueNames() ?? new string[0];
            }
        }

        public object GetValue(string key, string valueName, object defaultValue)
        {
            using (RegistryKey opened = Open(key))
            {
                return opened?.GetValue(valueName, defaultValue) ?? defaultValue;
            }
        }

        public void SetValue(string key, string valueName, object value)
        {
            CreateKey(key);
            using (RegistryKey opened = Open(key, true))
            {
                opened.SetValue(valueName, value);
            }
        }

        public void DeleteValue(string key, string valueName)
        {
            using (RegistryKey opened = Open(key, true))
            {
                opened?.DeleteValue(valueName, false);
            }
        }

        public IDisposable Watch(string key, string valueName, Action<string, string, object> onChanged)
        {
            Dictionary<string, object> seen = Snapshot(key, valueName);
            var timer = new Timer(_ =>
            {
                Dictionary<string, object> now = Snapshot(key, valueName);
                foreach (string name in now.Keys.Union(seen.Keys).ToList())
                {
                    now.TryGetValue(name, out object newValue);
                    seen.TryGetValue(name, out object oldValue);
                    if (!Equals(newValue, oldValue))
                    {
                        onChanged(key, name, newValue);
                    }
                }

                seen = now;
            });
            timer.Change(WatchInterval, WatchInterval);
            return timer;
        }

        private Dictionary<string, object> Snapshot(string key, string valueName)
        {
            using (RegistryKey opened = Open(key))
            {
                IEnumerable<string> names = valueName != null ? new[] { valueName } : opened?.GetValueNames() ?? new string[0];
                return names.Select(n => (n, v: opened?.GetValue(n))).Where(p => p.v != null).ToDictionary(p => p.n, p => p.v);
            }
        }

        private static RegistryKey Open(string key, bool writable = false)
        {
            string name = Normalize(key);
            int separator = name.IndexOf('\\');
            if (separator < 0)
            {
                return RegistryHelper.OpenRegistryKeyFromFullName(name);
            }

            return RegistryHelper.OpenRegistryKeyFromFullName(name.Substring(0, separator)).OpenSubKey(name.Substring(separator + 1), writable);
        }

        /// <summary>Key names built with Path.Join carry the system's path separator; the registry's is '\'.</summary>
        private static string Normalize(string key) => key.Replace(Path.DirectorySeparatorChar, '\\').TrimEnd('\\');
    }
}
