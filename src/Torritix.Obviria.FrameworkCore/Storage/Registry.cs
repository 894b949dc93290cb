using System;
using Microsoft.Win32;
using Torritix.Obviria.FrameworkCore.IO;

namespace Torritix.Obviria.FrameworkCore.Storage
{
    /// <summary>
    /// Registry look-ups by full path, starting with the hive's name (HKEY_LOCAL_MACHINE\...).
    /// </summary>
    public static class Registry
    {
        public static bool KeyExists(String fullPath)
        {
            using (RegistryKey key = OpenKey(fullPath))
            {
                return key != null;
            }
        }

        /// <summary>
        /// The last part of the full path names the value; a missing key or value gives the default.
        /// </summary>
        public static object GetValue(String fullPath, object defaultValue)
        {
            return GetValue(new Path<BackSlash>(fullPath), defaultValue);
        }

        public static object GetValue(Path<BackSlash> path, object defaultValue)
        {
            using (RegistryKey key = OpenKey(path.Key))
            {
                return key?.GetValue(path.Value, defaultValue) ?? defaultValue;
            }
        }

        /// <summary>
        /// Creates the key (and the keys above it) unless it is there.
        /// </summary>
        public static void CreateKey(String fullPath)
        {
            int index = fullPath.IndexOf('\\');
            if (index > 0)
            {
                GetHive(fullPath.Substring(0, index))?.CreateSubKey(fullPath.Substring(index + 1))?.Dispose();
            }
        }

        /// <summary>
        /// The last part of the full path names the value; its key is created when missing.
        /// </summary>
        public static void SetValue(String fullPath, object value, RegistryValueKind valueKind)
        {
            var path = new Path<BackSlash>(fullPath);
            CreateKey(path.Key);
            using (RegistryKey key = OpenKey(path.Key, true))
            {
                key.SetValue(path.Value, value, valueKind);
            }
        }

        private static RegistryKey OpenKey(String fullPath, bool writable = false)
        {
            if (String.IsNullOrEmpty(fullPath))
            {
                return null;
            }

            int index = fullPath.IndexOf('\\');
            String hiveName = index < 0 ? fullPath : fullPath.Substring(0, index);
            String subKey = index < 0 ? String.Empty : fullPath.Substring(index + 1);
            RegistryKey hive = GetHive(hiveName);

            if (hive == null)
            {
                return null;
            }

            try
            {
                return subKey.Length == 0 ? hive : hive.OpenSubKey(subKey, writable);
            }
            catch (System.Security.SecurityException)
            {
                return null;
            }
        }

        private static RegistryKey GetHive(String name)
        {
            switch (name.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    return Microsoft.Win32.Registry.LocalMachine;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    return Microsoft.Win32.Registry.CurrentUser;
                case "HKEY_CLASSES_ROOT":
                    return Microsoft.Win32.Registry.ClassesRoot;
                case "HKEY_USERS":
                    return Microsoft.Win32.Registry.Users;
                case "HKEY_CURRENT_CONFIG":
                    return Microsoft.Win32.Registry.CurrentConfig;
                default:
                    return null;
            }
        }
    }
}
