/*
 * Decides once, in the static constructor, whether the machine's chassis could hold a battery, and
 * also offers a Windows 11 version test. The constructor reads the ChassisTypes array of every
 * Win32_SystemEnclosure instance through WMI. It sets the flag as soon as any type is a portable
 * form factor or Other. If no such type turns up, or the query throws, the flag stays false and a
 * warning or an error is logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using Torritix.Obviria.Logger;

namespace LorveVan
{
    public static class SystemInfo
    {
        private static readonly ILog _Logger;
        private static readonly bool _CanContainBattery;

        static SystemInfo()
        {
            _Logger = LogManager.GetLogger(typeof(SystemInfo));
            _CanContainBattery = false;

            try
            {
                var unsupportedChassisTypeStrings = new List<string>();

                using (ManagementClass chassisClass = new ManagementClass("Win32_SystemEnclosure"))
                {
                    using (ManagementObjectCollection chassisCollection = chassisClass.GetInstances())
                    {
                        foreach (var managementObject in chassisCollection)
                        {
                            // ChassisTypes is cast to ushort[]; a missing value or another shape
                            // throws and ends in the catch, leaving the flag false.
                            foreach (ushort chassisTypeCode in ((ushort[])managementObject["ChassisTypes"]))
                            {
                                var type = (ChassisTypes)chassisTypeCode;
                                var chassisTypeString = Enum.GetName(typeof(ChassisTypes), type);

                                switch (type)
                                {
                                    case ChassisTypes.Other:
                                    case ChassisTypes.Portable:
                                    case ChassisTypes.Laptop:
                                    case ChassisTypes.Notebook:
                                    case ChassisTypes.Handheld:
                                    case ChassisTypes.SubNotebook:
                                    case ChassisTypes.Tablet:
                                    case ChassisTypes.Convertible:
                                    case ChassisTypes.Detachable:
                                        {
                                            _Logger.Info($"Current chassis type is {chassisTypeString}");

                                            _CanContainBattery = true;

                                            // Returning leaves the constructor at the first
                                            // portable match, which also skips the
                                            // unsupported-types warning.
                                            return;
                                        }

                                    default:
                                        unsupportedChassisTypeStrings.Add(chassisTypeString);
                                        break;
                                }
                            }
                        }
                    }
                }

                _Logger.Warn($"Unsupported chassis type(s) {string.Join(", ", unsupportedChassisTypeStrings.ToArray())}");
            }
            catch (Exception e)
            {
                _Logger.Error("Failed to get current chassis type", e);
            }
        }

        public static bool CanContainBattery()
        {
            return _CanContainBattery;
        }

        [ExcludeFromCodeCoverage]
        public static bool IsWindows11()
        {
            // RtlGetVersion returns 0 on success; Windows 11 still reports version 10.0, so build
            // 22000 or later decides it, e.g. 10.0.22621 passes and 10.0.19045 does not.
            return NativeMethods.RtlGetVersion(out var osVersionInfo) == 0 &&
                (osVersionInfo.Major == 10 && osVersionInfo.Minor == 0 && !(osVersionInfo.Build < 22000));
        }
    }
}
