using System;
using Microsoft.Win32;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Reads and writes registry strings.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>Reads a value of a key under HKEY_LOCAL_MACHINE; the default when the key or value is missing.</summary>
        public static string GetRegKeyString(string subKey, string valueName, string defaultValue)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
            {
                return GetRegKeyString(key, valueName, defaultValue);
            }
        }

        /// <summary>Reads a value of an open key; the default when the key (null) or value is missing.</summary>
        public static string GetRegKeyString(RegistryKey key, string valueName, string defaultValue)
        {
            return key?.GetValue(valueName)?.ToString() ?? defaultValue;
        }

        public static void SetRegKeyString(RegistryKey key, string valueName, string value)
        {
            key.SetValue(valueName, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Opens a key by its full name, such as HKEY_LOCAL_MACHINE\SOFTWARE\X; null when it does not exist.
        /// </summary>
        public static RegistryKey OpenRegistryKeyFromFullName(string fullName)
        {
            int separator = fullName.IndexOf('\\');
            string hiveName = separator < 0 ? fullName : fullName.Substring(0, separator);
            RegistryKey hive;
            switch (hiveName.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE": case "HKLM": hive = Registry.LocalMachine; break;
                case "HKEY_CURRENT_USER": case "HKCU": hive = Registry.CurrentUser; break;
                case "HKEY_USERS": case "HKU": hive = Registry.Users; break;
                case "HKEY_CLASSES_ROOT": case "HKCR": hive = Registry.ClassesRoot; break;
                default: throw new ArgumentException("Unknown registry hive: " + hiveName, nameof(fullName));
            }

            return separator < 0 ? hive : hive.OpenSubKey(fullName.Substring(separator + 1));
        }
    }
}
