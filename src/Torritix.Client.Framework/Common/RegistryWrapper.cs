using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Torritix.Client.Framework.Common
{
    /// <summary>What a registry read does when it fails.</summary>
    public enum ExceptionCheckBehavior
    {
        Throw,

        /// <summary>The failure is logged and an empty result returned.</summary>
        DoNotThrow
    }

    /// <summary>
    /// Reads of HKEY_LOCAL_MACHINE by key path.
    /// </summary>
    public interface IRegistryLocalMachine
    {
        bool SubKeyExists(string path);

        /// <summary>Names of the subkeys; null when the key does not exist.</summary>
        string[] GetSubKeys(string path);

        string GetRegKeyString(string path, string name, string defaultValue);

        int GetRegKeyInt(string path, string name, int defaultValue);

        bool GetRegKeyBoolean(string path, string name, bool defaultValue);

        /// <summary>Every value of the key by name; the default value under the empty name.</summary>
        Dictionary<string, object> GetEnumeratedValues(string path, ExceptionCheckBehavior behavior, ILog log);
    }

    /// <summary>
    /// The registry as the framework's plugins read it.
    /// </summary>
    public static class RegistryWrapper
    {
        public static IRegistryLocalMachine LocalMachine { get; } = new LocalMachineRegistry();

        private sealed class LocalMachineRegistry : IRegistryLocalMachine
        {
            public bool SubKeyExists(string path)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    return key != null;
                }
            }

            public string[] GetSubKeys(string path)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    return key?.GetSubKeyNames();
                }
            }

            public string GetRegKeyString(string path, string name, string defaultValue) => RegistryHelper.GetRegKeyString(path, name, defaultValue);

            public int GetRegKeyInt(string path, string name, int defaultValue)
            {
                return int.TryParse(GetRegKeyString(path, name, null), out int value) ? value : defaultValue;
            }

            public bool GetRegKeyBoolean(string path, string name, bool defaultValue)
            {
                string value = GetRegKeyString(path, name, null);
                if (int.TryParse(value, out int number))
                {
                    return number != 0;
                }

                return bool.TryParse(value, out bool flag) ? flag : defaultValue;
            }

            public Dictionary<string, object> GetEnumeratedValues(string path, ExceptionCheckBehavior behavior, ILog log)
            {
                var values = new Dictionary<string, object>();
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                    {
                        foreach (string name in key?.GetValueNames() ?? new string[0])
                        {
                            values[name] = key.GetValue(name);
                        }
                    }
                }
                catch (Exception e) when (behavior == ExceptionCheckBehavior.DoNotThrow)
                {
                    log?.Error(e, $"Cannot read the values of {path}");
                }

                return values;
            }
        }
    }
}
