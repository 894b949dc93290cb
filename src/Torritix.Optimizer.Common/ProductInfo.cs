/*
 * Looks up Windows Installer product details in the registry. The value names under an upgrade
 * code's UpgradeCodes key hold packed product codes, and the first 32-character name is unpacked
 * into a braced GUID. That GUID keys the Uninstall entries, searched in the native view first and
 * then under WOW6432Node, to give installed state, version, install location and a date taken from
 * the location folder.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using ObviriaRegistry = Torritix.Obviria.FrameworkCore.Storage.Registry;
using ObviriaPath = Torritix.Obviria.FrameworkCore.IO.Path<Torritix.Obviria.FrameworkCore.IO.BackSlash>;
using Microsoft.Win32;
using System.Linq;

namespace Torritix.Optimizer.Common
{
    public static class ProductInfo
    {
        //***** methods *****

        [ExcludeFromCodeCoverage]
        public static string GetMsiLocalMachineProductCode(string localMachineUpgradeCode)
        {
            string key = $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\{localMachineUpgradeCode}";

            if (ObviriaRegistry.KeyExists($@"{Registry.LocalMachine.Name}\{key}"))
            {
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(key))
                {
                    // Product codes are stored as value names, not values, and the first name of
                    // 32 characters is used.
                    foreach (string s in subKey?.GetValueNames())
                    {
                        if (s.Length == 32)
                        {
                            return UpgradeCodeToGuid(s);
                        }
                    }
                }
            }

            // Empty when the upgrade code has no key or no 32-character value name.
            return string.Empty;
        }

        [ExcludeFromCodeCoverage]
        public static bool IsInstalled(string root, string guid)
        {
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(guid))
            {
                return false;
            }

            bool isInstalled = ObviriaRegistry.KeyExists($@"{root}\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{guid}");

            if (!isInstalled)
            {
                isInstalled = ObviriaRegistry.KeyExists($@"{root}\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{guid}");
            }

            return isInstalled;
        }

        [ExcludeFromCodeCoverage]
        public static string GetDisplayVersion(string root, string guid)
        {
            return GetProductInfoValue(root, guid, "DisplayVersion");
        }

        [ExcludeFromCodeCoverage]
        public static DateTime GetInstallDate(string root, string guid)
        {
            string installLocation = GetInstallLocation(root, guid);

            // The date is the install folder's creation time, not a value stored by the installer,
            // and an empty location or any other failure gives DateTime.MinValue.
            try
            {
                return Directory.GetCreationTime(installLocation);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        [ExcludeFromCodeCoverage]
        public static string GetInstallLocation(string root, string guid)
        {
            return GetProductInfoValue(root, guid, "InstallLocation");
        }

        [ExcludeFromCodeCoverage]
        private static string GetProductInfoValue(string root, string guid, string key)
        {
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            string value = (string)ObviriaRegistry.GetValue($@"{root}\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{guid}\{key}", string.Empty);

            // A missing or empty native entry falls through to the 32-bit view.
            if (string.IsNullOrEmpty(value))
            {
                value = (string)ObviriaRegistry.GetValue($@"{root}\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{guid}\{key}", string.Empty);
            }

            return value;
        }

        private static string UpgradeCodeToGuid(string code)
        {
            // Each slice is reversed in place: the three whole groups, then the last eight bytes
            // as pairs. For example "01234567" becomes "76543210" and "AB" becomes "BA". The
            // widths add up to 32.
            int[] pattern = { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };

            StringBuilder sb = new StringBuilder();

            int i = 0;

            foreach (int p in pattern)
            {
                sb.Append(code.Substring(i, p).Reverse().ToArray());

                i += p;
            }

            // Format "B" writes the hyphenated GUID in braces, the form used for Uninstall key
            // names.
            return new Guid(sb.ToString()).ToString("B");
        }
    }
}
