/*
 * Exposes five power settings as proxy items: peak shift on or off, the peak shift battery
 * threshold, thermal mode, charging mode, and advanced charge on or off. Each item's getter and
 * setter lambdas read and write hardware state through the IPowerManagement service resolved from
 * the running SystemPowerConfiguration plugin. Every setter first refuses the change when DPMInfo
 * reports the matching GPO as enabled, then reads the current state, validates the request against
 * it, writes it and checks the returned ErrorEnum. Getters return null when the service call
 * throws or, for the battery settings, when no battery is active. Enabling peak shift or advanced
 * charge also switches the IDynamicCharge plugin off, while charging mode refuses changes while
 * that plugin is on.
 */
using System;
using System.Collections.Generic;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Optimizer.Common;
using System.Diagnostics.CodeAnalysis;
using Framework = Torritix.Enterprise.Client.Framework;

namespace Torritix.Optimizer.Plugin.SystemPowerConfiguration
{
    /// <summary>
    /// Holds only static members: a logger, the item array, and a service lookup that is repeated
    /// on every access.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class ProxySettings
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ProxySettings));

        /// <summary>
        /// Built once during type initialization. The lambdas capture only static members, so they
        /// resolve the service and battery index afresh each time they run. Each item pairs a name,
        /// a setter that reads the requested value through ToString and returns a
        /// SettingsChangeResult, a getter that returns a boxed value or null, and metadata.
        /// </summary>
        public static ProxySettingsItem[] ProxySettingsItems { get; } = new List<ProxySettingsItem>()
        {
            new ProxySettingsItem(new SettingsName("PeakShiftState"),
                (value) =>
                {
                    // When DPMInfo reports the peak shift GPO as enabled, the change is refused
                    // with the policy message before the hardware is touched.
                    if (DPMInfo.IsInstalled && DPMInfo.IsPeakShiftGPOEnabled)
                    {
                        return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>(SystemPowerConfiguration.DPMGPOPeakShiftErrorMsg));
                    }

                    PeakShift peakShiftInfo;
                    try
                    {
                        // Reading the whole PeakShift record first keeps its other fields, such as
                        // the thresholds and battery threshold, unchanged when the record is
                        // written back with only Enabled altered.
                        peakShiftInfo = _powerManagement.GetPeakShiftInformation();
                        _ = peakShiftInfo.Enabled;
                        // Only text equal to "True", ignoring case, enables the feature, so "true"
                        // and "TRUE" enable it. Any other text, such as "1" or "yes", disables it
                        // rather than failing.
                        peakShiftInfo.Enabled = value.ToString().Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase);
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("PeakShiftState retrieves PeakShiftInformation fail: ", e);
                        return SettingsChangeResult.Fail();
                    }

                    var result = ErrorEnum.TorritixBiosError;
                    try
                    {
                        result = _powerManagement.SetPeakShiftInformation(peakShiftInfo);
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("PeakShiftState tries SetPeakShiftInformation: ", e);
                        return SettingsChangeResult.Fail();
                    }

                    // A non-Success code from the write is logged with its value and returned as a
                    // plain failure without a displayable message.
                    if (result != ErrorEnum.Success)
                    {
                        _Logger.Error($"Failed to set PeakShift setting due to {result}.");
                        return SettingsChangeResult.Fail();
                    }

                    // After a successful enable, the IDynamicCharge plugin is switched off. A
                    // failure there is only logged at Info level, so the setting still reports
                    // success.
                    if (peakShiftInfo.Enabled)
                    {
                        try
                        {
                            Framework.Plugin<SystemPowerConfiguration>.Instance.SetOtherPluginState("IDynamicCharge", false);
                        }
                        catch (Exception e)
                        {
                            _Logger.Info("PeakShiftState tries to disable dynamic charge failed: ", e);
                        }
                    }

                    return SettingsChangeResult.Success();
                },
                () =>
                {
                    try
                    {
                        // Returns the boxed Enabled flag. The catch also covers a null service,
                        // because a call through a null _powerManagement throws and ends here with
                        // null.
                        PeakShift peakShiftInfo = _powerManagement.GetPeakShiftInformation();
                        return peakShiftInfo.Enabled;
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("Fail to get PeakShift setting, GetPeakShiftInformation: ", e);
                        return null;
                    }
                },
                new SettingsMetadata("Enable or Disable PeakShift",
                    allowedValues: new string[] { "True", "False" },
                    allowValuesNotInDiscreteList: false, readOnly: false, hidden: false
                )),

            new ProxySettingsItem(new SettingsName("PeakShiftBatteryThreshold"),
                (value) =>
                {
                    if (DPMInfo.IsInstalled && DPMInfo.IsPeakShiftGPOEnabled)
                    {
                        return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>(SystemPowerConfiguration.DPMGPOPeakShiftErrorMsg));
                    }
                    // The value must parse as an integer, so "abc" or "50.5" is refused with a
                    // message naming the value before any hardware call.
                    if (!int.TryParse(value.ToString(), out int parsedValue))
                    {
                        return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>($"{value} is not a valid number."));
                    }

                    PeakShift peakShiftInfo;
                    try
                    {
                        peakShiftInfo = _powerManagement.GetPeakShiftInformation();
                        // The threshold is accepted only while peak shift is enabled, as reported
                        // by the device at this moment.
                        if (!peakShiftInfo.Enabled)
                        {
                            return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>("Peak Shift Threshold is not configurable in Torritix Optimizer while Peak Shift is not enabled."));
                        }
                        // Both bounds come from the device and are inclusive. For example, with
                        // LowerThreshold 25 and UpperThreshold 100, the values 25 and 100 are
                        // accepted, while 24 or 101 are refused with a message quoting the range.
                        if (parsedValue < peakShiftInfo.LowerThreshold || parsedValue > peakShiftInfo.UpperThreshold)
                        {
                            return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>($"The range of Peak Shift Threshold is from {peakShiftInfo.LowerThreshold} ~ {peakShiftInfo.UpperThreshold}."));
                        }
                        // Only BatteryThreshold changes; the rest of the record read above,
                        // including Enabled, is written back as it was.
                        peakShiftInfo.BatteryThreshold = parsedValue;
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("PeakShiftBatteryThreshold retrieves PeakShiftInformation fail: ", e);
                        return SettingsChangeResult.Fail();
                    }

                    var result = ErrorEnum.TorritixBiosError;
                    try
                    {
                        result = _powerManagement.SetPeakShiftInformation(peakShiftInfo);
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("PeakShiftBatteryThreshold tries SetPeakShiftInformation: ", e);
                        return SettingsChangeResult.Fail();
                    }

                    if (result != ErrorEnum.Success)
                    {
                        _Logger.Error($"Failed to set PeakShift threshold due to {result}.");
                        return SettingsChangeResult.Fail();
                    }

                    return SettingsChangeResult.Success();
                },
                () =>
                {
                    try
                    {
                        PeakShift peakShiftInfo = _powerManagement.GetPeakShiftInformation();
                        // The boxed threshold is returned, or null if the read throws or the
                        // service is missing.
                        return peakShiftInfo.BatteryThreshold;
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("Fail to get PeakShift threshold, GetPeakShiftInformation: ", e);
                        return null;
                    }
                },
                new SettingsMetadata("PeakShift Battery threshold that system uses battery and then switches to AC power"
                )),


            new ProxySettingsItem(new SettingsName("ThermalMode"),
                (value) =>
                {
                    if (DPMInfo.IsInstalled && DPMInfo.IsThermalModeGPOEnabled)
                    {
                        return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>(SystemPowerConfiguration.DPMGPOThermalModeErrorMsg));
                    }

                    ThermalTables info;
                    try
                    {
                        // Thermal mode can be changed only while FanFailureMode is FanOn. Any
                        // other fan failure mode refuses the change with the fan failure message.
                        info = _powerManagement.GetUsttInformation();
                        if (info.FanFailureMode != FanFailureModesEnum.FanOn)
                        {
                            return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>(SystemPowerConfiguration.FanFailureErrorMsg));
                        }
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("ThermalMode retrieves fan failure fail: ", e);
                        return SettingsChangeResult.Fail();
                    }

                    // Parsing ignores case and, as Enum.TryParse does, also accepts a numeric
                    // string. Text that matches neither falls to the else branch and fails with a
                    // parse message.
                    if (Enum.TryParse(value.ToString(), true, out ThermalModeEnum thermalModeValue))
                    {
                        var result = ErrorEnum.TorritixBiosError;
                        try
                        {
                            result = _powerManagement.SetUsttInformation(thermalModeValue);
                        }
                        catch (Exception e)
                        {
                            _Logger.Error("ThermalMode set thermal mode fail: ", e);
                            return SettingsChangeResult.Fail();
                        }
                        if (result == ErrorEnum.Success)
                        {
                            // After a successful write, the mode is passed on to the EPP mapping
                            // only when UsttEppMappingUtility.CanSync is true. That call's outcome
                            // is not awaited or checked, so it does not affect the result returned
                            // here.
                            if (UsttEppMappingUtility.CanSync)
                            {
                                UsttEppMappingUtility.ApplyUsttToEppAsync(thermalModeValue);
                            }

                        }
                        else
                        {
                            _Logger.Error($"Failed to set thermal mode due to {result}.");
                            return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>("Failed to set thermal mode."));
                        }
                    }
                    else
                    {
                        return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>("Failed to set thermal mode. Cannot parse thermal mode correctly."));
                    }

                    return SettingsChangeResult.Success();
                },
                () =>
                {
                    try
                    {
                        ThermalTables info = _powerManagement.GetUsttInformation();
                        // Reports ThermalModeEnum.Unknown instead of the current mode whenever the
                        // fan is not in FanOn, the same state in which the setter refuses changes.
                        var _thermalMode = info.FanFailureMode == FanFailureModesEnum.FanOn
                                            ? info.CurrentThermalMode
                                            : ThermalModeEnum.Unknown;
                        return _thermalMode;
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("Fail to get ustt info, GetUsttInformation: ", e);
                        return null;
                    }
                },
                new SettingsMetadata("Thermal mode"
                )),

            new ProxySettingsItem(new SettingsName("ChargingMode"),
                (value) =>
                {
                    var batteryProperty = new BatteryProperty();
                    // Either the charging mode GPO or the advanced charge GPO blocks this setting;
                    // the advanced charge setter checks the same pair.
                    if (DPMInfo.IsInstalled && (DPMInfo.IsChargingModeGPOEnabled || DPMInfo.IsAdvancedChargeGPOEnabled))
                    {
                        return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>(SystemPowerConfiguration.DPMGPOChargingModeErrorMsg));
                    }

                    try
                    {
                        // The change is refused while the IDynamicCharge plugin is on. If that
                        // state cannot be read, the error is logged and the setter carries on as
                        // if the plugin were off.
                        if (Framework.Plugin<SystemPowerConfiguration>.Instance.GetOtherPluginState("IDynamicCharge"))
                        {
                            return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>("Charging Mode is being managed by Dynamic Charge."));
                        }
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("ChargingMode try to get dynamic charge state failed: ", e);
                    }

                    // A negative index means no active battery. The same index is used for the
                    // first read, the write and the read-back below.
                    int index = Framework.Plugin<SystemPowerConfiguration>.Instance.FirstActiveBatterySystemIndex;

                    if (index < 0)
                    {
                        return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>("No available battery."));
                    }

                    try
                    {
                        batteryProperty = _powerManagement.GetBatteryProperty(index);
                        // A battery already in AdvancedCharge mode is left as it is, so this
                        // setting cannot move a battery out of advanced charge.
                        if (batteryProperty.CurrentChargeMode == BatteryChargeModeEnum.AdvancedCharge)
                        {
                            return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>("Charging Mode is being managed by Advanced Charge."));
                        }
                    }
                    catch (Exception e)
                    {
                        _Logger.Error($"ChargingMode retrieve origin BatteryProperty fail, {nameof(_powerManagement.GetBatteryProperty)}({index}): ", e);
                        return SettingsChangeResult.Fail();
                    }


                    // BatteryChargeMode is parsed ignoring case, and numeric strings are accepted
                    // as Enum.TryParse allows.
                    var isValidValue = Enum.TryParse(value.ToString(), true, out BatteryChargeMode mode);


                    if (isValidValue)
                    {
                        var result = ErrorEnum.TorritixBiosError;
                        try
                        {
                            // Custom mode reuses the start and stop charging limits from the
                            // property read above, so switching to Custom keeps the limits the
                            // battery already has.
                            if (mode == BatteryChargeMode.Custom)
                            {
                                result = _powerManagement.SetBatteryCustomChargingMode(index,
                                    batteryProperty.CurrentStartChargingLimit,
                                    batteryProperty.CurrentStopChargingLimit);
                            }
                            else
                            {
                                // Other modes are cast to BatteryChargeModeEnum by numeric value,
                                // so each mode must have the same underlying number in
                                // BatteryChargeMode and BatteryChargeModeEnum.
                                result = _powerManagement.SetBatteryChargingMode((BatteryChargeModeEnum)mode, index);
                            }
                        }
                        catch (Exception e)
                        {
                            _Logger.Error($"ChargingMode set ChargingMode {mode} failed: ", e);
                            return SettingsChangeResult.Fail();
                        }
                        if (result != ErrorEnum.Success)
                        {
                            _Logger.Error($"ChargingMode: Failed to set charging mode due to {result}.");
                            return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>("Failed to set charging mode."));
                        }
                    }
                    else
                    {
                        return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>("Failed to set charging mode. Cannot parse charging mode correctly."));
                    }

                    //in case for false success
                    try
                    {
                        // Reads the property again and compares the modes as bytes. For example,
                        // if mode 2 was requested but the battery still reports 1, a write that
                        // returned Success is reported as a failure.
                        var batteryPropertyNow = _powerManagement.GetBatteryProperty(index);
                        if ((byte)batteryPropertyNow.CurrentChargeMode == (byte)mode)
                            return SettingsChangeResult.Success();
                        else
                            return SettingsChangeResult.Fail(FailCode.GPO,
                                new DisplayableValue<string>("Failed to set charging mode."));
                    }
                    catch(Exception e)
                    {
                        _Logger.Error($"Read back BatteryProperty fail, {nameof(_powerManagement.GetBatteryProperty)}({index}): ", e);
                        return SettingsChangeResult.Fail();
                    }

                },
                () =>
                {
                    int index = Framework.Plugin<SystemPowerConfiguration>.Instance.FirstActiveBatterySystemIndex;
                    if (index < 0)
                    {
                        return null;
                    }

                    try
                    {
                        // The device enum is cast back to BatteryChargeMode by value, the reverse
                        // of the setter's cast.
                        BatteryChargeMode chargeMode = (BatteryChargeMode)_powerManagement.GetBatteryProperty(index).CurrentChargeMode;
                        return chargeMode;
                    }
                    catch (Exception e)
                    {
                        _Logger.Error($"ChargingMode get BatteryProperty failed, {nameof(_powerManagement.GetBatteryProperty)}({index}): ", e);
                        return null;
                    }
                },
                new SettingsMetadata("Charging mode")
                ),

              new ProxySettingsItem(new SettingsName("AdvancedChargeState"),
                (value) =>
                {
                    if (DPMInfo.IsInstalled && (DPMInfo.IsChargingModeGPOEnabled || DPMInfo.IsAdvancedChargeGPOEnabled))
                    {
                        return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>(SystemPowerConfiguration.DPMGPOAdvancedChargeErrorMsg));
                    }
                    int index = Framework.Plugin<SystemPowerConfiguration>.Instance.FirstActiveBatterySystemIndex;
                    if (index < 0)
                    {
                        return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>("No available battery."));
                    }

                    BatteryProperty batteryProperty = null;
                    try
                    {
                        batteryProperty = _powerManagement.GetBatteryProperty(index);
                        // Refuses with the advanced charge message when the property is null,
                        // carries a non-Success Error, or shows the battery does not support
                        // advanced charging.
                        if (batteryProperty == null || batteryProperty.Error != ErrorEnum.Success || !batteryProperty.SupportsAdvancedChargingMode)
                        {
                            return SettingsChangeResult.Fail(FailCode.GPO, new DisplayableValue<string>(SystemPowerConfiguration.AdvancedChargeErrorMsg));
                        }
                    }
                    catch (Exception e)
                    {
                        _Logger.Error($"AdvancedChargeState retrieve origin BatteryProperty fail, {nameof(_powerManagement.GetBatteryProperty)}({index}): ", e);
                        return SettingsChangeResult.Fail();
                    }

                    BatteryChargeModeEnum currentChargeMode = batteryProperty.CurrentChargeMode;
                    // As with PeakShiftState, only text equal to "True", ignoring case, enables
                    // advanced charge; any other text requests disabling it.
                    var enable = value.ToString().Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase);
                    try
                    {
                        // A non-Success result from EnableAdvancedCharge fails at once, with no
                        // message and nothing logged.
                        if (_powerManagement.EnableAdvancedCharge(enable) != ErrorEnum.Success)
                        {
                            return SettingsChangeResult.Fail();
                        }
                    }
                    catch (Exception e)
                    {
                        _Logger.Error($"AdvancedChargeState enables advanced charge mode failed, {nameof(_powerManagement.EnableAdvancedCharge)}({enable}): ", e);
                        return SettingsChangeResult.Fail();
                    }

                    // As with peak shift, enabling advanced charge switches the IDynamicCharge
                    // plugin off. A failure there is logged at Info level and does not change the
                    // result.
                    if (enable)
                    {
                        try
                        {
                            Framework.Plugin<SystemPowerConfiguration>.Instance.SetOtherPluginState("IDynamicCharge", false);
                        }
                        catch (Exception e)
                        {
                            _Logger.Info("AdvancedChargeState try to disable dynamic charge failed: ", e);
                        }
                    }

                    return SettingsChangeResult.Success();
                },
                () =>
                {
                    int index = Framework.Plugin<SystemPowerConfiguration>.Instance.FirstActiveBatterySystemIndex;
                    if (index < 0)
                    {
                        return null;
                    }
                    try
                    {
                        BatteryProperty batteryProperty = _powerManagement.GetBatteryProperty(index);
                        var currentChargeMode = batteryProperty.CurrentChargeMode;
                        // Reports true exactly when the battery's CurrentChargeMode is
                        // AdvancedCharge. Null means there is no active battery or the read
                        // failed.
                        return currentChargeMode == BatteryChargeModeEnum.AdvancedCharge;
                    }
                    catch (Exception e)
                    {
                        _Logger.Error($"AdvancedChargeState get BatteryProperty failed, {nameof(_powerManagement.GetBatteryProperty)}({index}): ", e);
                        return null;
                    }
                },
                new SettingsMetadata("Enable or Disable AdvancedCharge",
                    allowedValues: new string[] { "True", "False" },
                    allowValuesNotInDiscreteList: false, readOnly: false, hidden: false)
                ),
        }.ToArray();
        /// <summary>
        /// Resolved afresh on every access from the current plugin instance's command router. It is
        /// null when the instance or the router is missing, and any call through it then throws
        /// NullReferenceException. Every such call sits inside a try block, so the setters turn
        /// this into a failure and the getters into null.
        /// </summary>
        private static IPowerManagement _powerManagement
        {
            get
            {
                return Framework.Plugin<SystemPowerConfiguration>.Instance?.CommandRouter?.Get<IPowerManagement>();
            }
        }
    }
}
