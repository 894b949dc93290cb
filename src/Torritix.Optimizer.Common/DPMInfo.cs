/*
 * Reads from the local machine registry whether the product with a fixed MSI upgrade code is
 * installed and when, and whether each of four group policy feature switches is on. Each property
 * is recomputed on every access: the product code comes from ProductInfo and is passed to its
 * installation and date queries, while each policy flag is its own registry read under one
 * policies key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using ObviriaRegistry = Torritix.Obviria.FrameworkCore.Storage.Registry;
using ObviriaPath = Torritix.Obviria.FrameworkCore.IO.Path<Torritix.Obviria.FrameworkCore.IO.BackSlash>;

namespace Torritix.Optimizer.Common
{
    [ExcludeFromCodeCoverage]
    public static class DPMInfo
    {
        public static string ProductCode => ProductInfo.GetMsiLocalMachineProductCode(_UpgradeCode);

        /// <summary>
        /// If no product code is found, ProductCode is empty and ProductInfo.IsInstalled returns
        /// false.
        /// </summary>
        public static bool IsInstalled => ProductInfo.IsInstalled(Registry.LocalMachine.ToString(), ProductCode);

        public static DateTime InstallDateTime => ProductInfo.GetInstallDate(Registry.LocalMachine.ToString(), ProductCode);

        public static bool IsChargingModeGPOEnabled => GetGPOState("BatterySettingsGroup");

        public static bool IsThermalModeGPOEnabled => GetGPOState("TMFeatureEnablementGroup");

        public static bool IsAdvancedChargeGPOEnabled => GetGPOState("ACFeatureEnablementGroup");

        public static bool IsPeakShiftGPOEnabled => GetGPOState("PSFeatureEnablementGroup");

        /// <summary>
        /// True when at least one of the four policy switches is set, while IsGPOLocked below
        /// requires all four.
        /// </summary>
        public static bool IsGPOEnabled => IsChargingModeGPOEnabled || IsThermalModeGPOEnabled || IsAdvancedChargeGPOEnabled || IsPeakShiftGPOEnabled;

        public static bool IsGPOLocked => IsChargingModeGPOEnabled && IsThermalModeGPOEnabled && IsAdvancedChargeGPOEnabled && IsPeakShiftGPOEnabled;

        private static readonly string _GPOPath = $"{Registry.LocalMachine.Name}\\SOFTWARE\\Policies\\Torritix\\CommandPowerManager";

        private static readonly string _UpgradeCode = "C4773E999DC44D6468BDF4283F68B7DF";

        //***** methods *****

        private static bool GetGPOState(string name)
        {
            try
            {
                // A missing value falls back to the string "False", and any read or conversion
                // failure also gives false.
                return Convert.ToBoolean(ObviriaRegistry.GetValue(new ObviriaPath(_GPOPath, name), bool.FalseString));
            }
            catch
            {
                return false;
            }
        }


    }
}
