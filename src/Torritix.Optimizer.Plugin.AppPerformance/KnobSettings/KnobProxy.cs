/*
 * Maps performance knob names such as "Processor.TurboBoost" or "System.EPP" onto named settings
 * reached through the ISettings service of AppPerformance.Instance.CommandRouter, reading them
 * with GetSetting and writing them with SetSetting. GetKnob turns a stored setting into a bool or
 * a string. SetKnob checks and converts the requested value for each knob, and it raises a reboot
 * toast for the BIOS-backed knobs when the settings layer reports that a reboot is needed. For the
 * storage, graphics and power plan knobs, SetKnob skips the write when the current value already
 * matches. Before changing the VSync and EPP settings, SetKnob stores the prior value in
 * PersistentSettings, and RevertToLastKnobs later writes those stored values back. HasConflict
 * compares two requested knob values, and CachedUSTT keeps one setting read in static state for
 * ten minutes.
 */
namespace Torritix.Optimizer.Plugin.AppPerformance.KnobSettings
{
    using Torritix.Obviria.Logger;
    using Torritix.Enterprise.Client.Framework.Contract;
    using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
    using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
    using Torritix.Enterprise.Client.Framework.Contract.Settings;
    using Torritix.Enterprise.Client.Framework.Contract.Toast;
    using LorveVan.ManagementEvent;
    using Torritix.Optimizer.Plugin.BatteryExtender;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Knob proxy
    /// </summary>
    internal sealed class KnobProxy
    {
        /// <summary>
        /// Defines the value of VSYNC OFF.
        /// </summary>
        public const string VSYNC_OFF = "OFF";

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(KnobProxy));

        /// <summary>
        /// Get PowerStatus.BatteryLifePercent
        /// </summary>
        private static readonly Func<float> _GetBatteryLifePercent = () => SystemInformation.PowerStatus.BatteryLifePercent;

        /// <summary>
        /// Detect system is plugged in
        /// </summary>
        private static readonly Func<bool> _IsSystemPluggedIn = () => SystemPowerWatcher.IsSystemPluggedIn();

        /// <summary>
        /// The mapping between DPO and WMI
        /// </summary>
        private static readonly Dictionary<string, string> _DpoCpuCoreMapping = new ()
        {
            { "CPU_CORE_ALL", "CoresAll" },
            { "CPU_CORE_ONE", "1" },
            { "CPU_CORE_TWO", "2" },
            { "CPU_CORE_FOUR", "4" },
            { "CPU_CORE_SIX", "6" },
            { "CPU_CORE_EIGHT", "8" },
            { "CPU_CORE_TEN", "10" },
            { "CPU_CORE_TWELVE", "12" },
            { "CPU_CORE_FOURTEEN", "14" },
            { "CPU_CORE_SIXTEEN", "16" },
        };

        /// <summary>
        /// Defines the cached interval for USTT to reduce the queries in WMI traces.
        /// </summary>
        private static readonly TimeSpan USTT_CACHED_INTERVAL = new (0, 10, 0);

        /// <summary>
        /// The time when the cached USTT got cached.
        /// </summary>
        private static DateTime _CachedUSTTStartTime = DateTime.MinValue;

        /// <summary>
        /// The cached USTT.
        /// </summary>
        private static string _CachedUSTT = string.Empty;

        /// <summary>
        /// Converts string to boolean
        /// </summary>
        /// <param name="str">The string contains the value of boolean</param>
        /// <returns>The boolean value</returns>
        public static bool StrToBool(string str)
        {
            // Case-insensitive match against "Enabled" and "True": "enabled" or "TRUE" give true,
            // while "Disabled", "1", an empty string or null give false.
            return new string[] { "Enabled", "True" }.Any(x => string.Equals(x, str, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the USTT setting, refreshed once the cached interval has elapsed.
        /// </summary>
        public static string CachedUSTT
        {
            get
            {
                DateTime currentTime = DateTime.Now;
                // A fetch at time T is reused for reads up to T plus ten minutes; the first read
                // after that fetches again and restarts the span from the current time.
                if (currentTime - _CachedUSTTStartTime > USTT_CACHED_INTERVAL)
                {
                    // The fetched value replaces the cache even when it is empty or null, so a
                    // failed read is also kept for the full interval.
                    _CachedUSTT = GetSetting("IPowerManager.Settings.USTT");
                    _CachedUSTTStartTime = currentTime;
                }

                return _CachedUSTT;
            }
        }

        /// <summary>
        /// Get setting by the setting name
        /// </summary>
        /// <param name="settingName">The setting name</param>
        /// <returns>The setting value or null</returns>
        private static string GetSetting(string settingName)
        {
            // Stays string.Empty when the setting name is not in the item list, so callers test
            // with string.IsNullOrEmpty to cover both the not-found case and a null value.
            string value = string.Empty;
            try
            {
                // The settings service is looked up on every call; a failure in the lookup is
                // handled by the catch below.
                var settings = AppPerformance.Instance.CommandRouter.Get<ISettings>();

                // The setting is read only if an item whose invariant name matches settingName,
                // ignoring case, appears in the list returned for that name.
                if (settings.GetItemList(settingName).FirstOrDefault((SettingsItem item) => string.Equals(item.Name.Invariant.ToString(), settingName, StringComparison.OrdinalIgnoreCase)) != null)
                {
                    value = settings.GetValue(new SettingsName(settingName))?.ToString();

                    // value is already null when this throws, so the exception is caught and
                    // logged below and the method returns null.
                    if (value == null)
                    {
                        throw new Exception("null object");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the router lookup, the item list or GetValue ends here; the
                // method returns whatever value held at that point instead of rethrowing.
                _Logger.Error("GetSetting: Failed to get " + settingName + " value  ", ex);
            }

            return value;
        }

        /// <summary>
        /// Set setting by the setting name
        /// </summary>
        /// <param name="settingName">The setting name</param>
        /// <param name="value">The value to be set</param>
        /// <returns>The knob status of the setting change</returns>
        private static KnobStatus SetSetting(string settingName, object value)
        {
            // Returned unchanged when the name is not found in the item list, so a missing setting
            // reports Success without any write.
            KnobStatus status = KnobStatus.Success;

            try
            {
                var settings = AppPerformance.Instance.CommandRouter.Get<ISettings>();

                if (settings.GetItemList(settingName).FirstOrDefault((SettingsItem item) => string.Equals(item.Name.Invariant.ToString(), settingName, StringComparison.OrdinalIgnoreCase)) != null)
                {
                    // The settings result is mapped to Success, Reboot or Failed by
                    // GetKnobStatusFromSettingResult.
                    status = GetKnobStatusFromSettingResult(settings.SetValue(new SettingsName(settingName), value));
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(SetSetting)}: Failed to set {settingName} value {value} ", ex);
                // Exceptions are reported to SetKnob as KnobStatus.Failed rather than propagated.
                return KnobStatus.Failed;
            }

            return status;
        }

        /// <inheritdoc cref="IKnobAppPerformance.GetKnob(string)"/>
        public static object GetKnob(string knobName)
        {
            string status;
            // Each supported knob reads one setting; an empty or null read yields null, the on/off
            // knobs return StrToBool of the text and the rest return the raw string.
            switch (knobName)
            {
                case "Processor.HyperThreading":
                    status = GetSetting("IBiosAttributes.Settings.HyperThreading");
                    return string.IsNullOrEmpty(status) ? null : StrToBool(status);

                case "Processor.CpuCores":
                    status = GetSetting("IBiosAttributes.Settings.CpuCore");
                    // The stored CpuCore value is returned as is, not translated back through
                    // _DpoCpuCoreMapping into a CPU_CORE_ key.
                    return string.IsNullOrEmpty(status) ? null : status;

                case "Processor.NUMA":
                    status = GetSetting("IBiosAttributes.Settings.NUMA");
                    return string.IsNullOrEmpty(status) ? null : StrToBool(status);

                case "Processor.TurboBoost":
                    status = GetSetting("IBiosAttributes.Settings.TurboBoost");
                    return string.IsNullOrEmpty(status) ? null : StrToBool(status);

                case "Storage.SuperFetch":
                    status = GetSetting("IMemoryPerformance.Settings.SuperFetch");
                    return string.IsNullOrEmpty(status) ? null : StrToBool(status);

                case "Storage.CacheVMEM":
                    status = GetSetting("IMemoryPerformance.Settings.CacheVMEM");
                    return string.IsNullOrEmpty(status) ? null : StrToBool(status);

                case "Storage.MemoryCompression":
                    status = GetSetting("IMemoryPerformance.Settings.MemoryCompression");
                    return string.IsNullOrEmpty(status) ? null : StrToBool(status);

                case "Storage.PageCombining":
                    status = GetSetting("IMemoryPerformance.Settings.PageCombining");
                    return string.IsNullOrEmpty(status) ? null : StrToBool(status);

                case "Graphics.NvidiaVSync":
                    status = GetSetting("IDiscreteGraphics.Settings.NvidiaVSync");
                    return string.IsNullOrEmpty(status) ? null : status;

                case "Graphics.NvidiaPerfMode":
                    status = GetSetting("IDiscreteGraphics.Settings.NvidiaPerfMode");
                    return string.IsNullOrEmpty(status) ? null : status;

                case "Graphics.AtiVSync":
                    status = GetSetting("IDiscreteGraphics.Settings.AtiVSync");
                    return string.IsNullOrEmpty(status) ? null : status;

                case "System.PowerPlan":
                    status = GetSetting("IPowerManager.Settings.PowerPlan");
                    return string.IsNullOrEmpty(status) ? null : status;

                case "System.EPP":
                    status = GetSetting("IPowerManager.Settings.EPP");
                    return string.IsNullOrEmpty(status) ? null : status;

                default:
                    // System.ProcessPriority, which SetKnob accepts, and any unknown name land
                    // here and return null.
                    _Logger.Warn("GetKnob: Unsupported knob " + knobName);
                    break;
            }

            return null;
        }

        /// <inheritdoc cref="IKnobAppPerformance.SetKnob(string, object, bool)"/>
        public static KnobStatus SetKnob(string knobName, object value, bool isSnapshot = false)
        {
            // value must be non-null for every knob except System.EPP, since the other cases call
            // value.ToString() directly; isSnapshot marks a restore of earlier values, which
            // suppresses reboot toasts and changes the EPP logic.
            switch (knobName)
            {
                case "Processor.HyperThreading":
                    // The BIOS-backed knobs are written without comparing against the current
                    // value; the requested value is re-encoded as "Enabled" or "Disabled".
                    var htStatus = SetSetting("IBiosAttributes.Settings.HyperThreading", StrToBool(value.ToString()) ? "Enabled" : "Disabled");
                    // A reboot toast is raised only for a live change that needs a reboot, not
                    // while restoring a snapshot.
                    if (htStatus == KnobStatus.Reboot && !isSnapshot)
                    {
                        SendAppPerformanceRebootToast();
                    }

                    return htStatus;

                case "Processor.CpuCores":
                    // A value with no matching key yields the default pair, whose Key is null, so
                    // the value is then written as given.
                    var cpuCoreMapping = _DpoCpuCoreMapping.FirstOrDefault(x => x.Key == value.ToString());
                    var cpuCoreStatus = SetSetting(
                        "IBiosAttributes.Settings.CpuCore",
                        cpuCoreMapping.Key == null ? value.ToString() : cpuCoreMapping.Value);
                    if (cpuCoreStatus == KnobStatus.Reboot && !isSnapshot)
                    {
                        SendAppPerformanceRebootToast();
                    }

                    return cpuCoreStatus;

                case "Processor.NUMA":
                    var numaStatus = SetSetting("IBiosAttributes.Settings.NUMA", StrToBool(value.ToString()) ? "Enabled" : "Disabled");
                    if (numaStatus == KnobStatus.Reboot && !isSnapshot)
                    {
                        SendAppPerformanceRebootToast();
                    }

                    return numaStatus;

                case "Processor.TurboBoost":
                    var tbStatus = SetSetting("IBiosAttributes.Settings.TurboBoost", StrToBool(value.ToString()) ? "Enabled" : "Disabled");
                    if (tbStatus == KnobStatus.Reboot && !isSnapshot)
                    {
                        SendAppPerformanceRebootToast();
                    }

                    return tbStatus;

                case "Storage.SuperFetch":
                    // An unreadable setting reads as false through StrToBool, so a request for
                    // false on it returns Success without writing.
                    if (StrToBool(GetSetting("IMemoryPerformance.Settings.SuperFetch")) == StrToBool(value.ToString()))
                    {
                        return KnobStatus.Success;
                    }

                    return SetSetting("IMemoryPerformance.Settings.SuperFetch", StrToBool(value.ToString()) ? "Enabled" : "Disabled");

                case "Storage.CacheVMEM":
                    if (StrToBool(GetSetting("IMemoryPerformance.Settings.CacheVMEM")) == StrToBool(value.ToString()))
                    {
                        return KnobStatus.Success;
                    }

                    return SetSetting("IMemoryPerformance.Settings.CacheVMEM", StrToBool(value.ToString()) ? "Enabled" : "Disabled");

                case "Storage.MemoryCompression":
                    if (StrToBool(GetSetting("IMemoryPerformance.Settings.MemoryCompression")) == StrToBool(value.ToString()))
                    {
                        return KnobStatus.Success;
                    }

                    return SetSetting("IMemoryPerformance.Settings.MemoryCompression", StrToBool(value.ToString()) ? "Enabled" : "Disabled");

                case "Storage.PageCombining":
                    if (StrToBool(GetSetting("IMemoryPerformance.Settings.PageCombining")) == StrToBool(value.ToString()))
                    {
                        return KnobStatus.Success;
                    }

                    return SetSetting("IMemoryPerformance.Settings.PageCombining", StrToBool(value.ToString()) ? "Enabled" : "Disabled");

                case "Graphics.NvidiaVSync":
                    // The current value must be readable; otherwise the change is refused before
                    // anything is stored.
                    var nVSync = GetSetting("IDiscreteGraphics.Settings.NvidiaVSync");
                    if (string.IsNullOrEmpty(nVSync))
                    {
                        return KnobStatus.Failed;
                    }

                    if (string.Equals(nVSync, value.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return KnobStatus.Success;
                    }

                    // The value being replaced is stored first so that RevertToLastKnobs can
                    // restore it; nothing is stored when the value already matched.
                    PersistentSettings.LastNvidiaVSync = nVSync;
                    return SetSetting("IDiscreteGraphics.Settings.NvidiaVSync", value.ToString());

                case "Graphics.NvidiaPerfMode":
                    var nPerfMode = GetSetting("IDiscreteGraphics.Settings.NvidiaPerfMode");
                    if (string.IsNullOrEmpty(nPerfMode))
                    {
                        return KnobStatus.Failed;
                    }

                    if (string.Equals(nPerfMode, value.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return KnobStatus.Success;
                    }

                    // No prior value is kept for NvidiaPerfMode, so RevertToLastKnobs does not
                    // restore it.
                    return SetSetting("IDiscreteGraphics.Settings.NvidiaPerfMode", value.ToString());

                case "Graphics.AtiVSync":
                    var aVSync = GetSetting("IDiscreteGraphics.Settings.AtiVSync");
                    if (string.IsNullOrEmpty(aVSync))
                    {
                        return KnobStatus.Failed;
                    }

                    if (string.Equals(aVSync, value.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return KnobStatus.Success;
                    }

                    // As in the Nvidia case, the replaced value is kept for RevertToLastKnobs.
                    PersistentSettings.LastAtiVSync = aVSync;
                    return SetSetting("IDiscreteGraphics.Settings.AtiVSync", value.ToString());

                case "System.PowerPlan":
                    var ppStatus = GetSetting("IPowerManager.Settings.PowerPlan");
                    if (string.IsNullOrEmpty(ppStatus))
                    {
                        return KnobStatus.Failed;
                    }

                    if (string.Equals(ppStatus, value.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return KnobStatus.Success;
                    }

                    // The power plan is changed only on AC power; because the equality check comes
                    // first, a plan that already matches still returns Success on battery.
                    if (LorveVan.ManagementEvent.SystemPowerWatcher.IsSystemPluggedIn())
                    {
                        return SetSetting("IPowerManager.Settings.PowerPlan", value.ToString());
                    }
                    else
                    {
                        _Logger.Info($"{nameof(SetKnob)}: Skip PowerPlan Knob because the system is running on battery.");
                        return KnobStatus.Failed;
                    }

                case "System.ProcessPriority":
                    // Accepted as a name but never applied; GetKnob and HasConflict treat it as
                    // unsupported.
                    _Logger.Info($"{nameof(SetKnob)}: SystemPolicyProcessPriority doesn't support.");
                    return KnobStatus.Failed;

                case "System.EPP":
                    // A snapshot restore skips the battery, USTT and persona checks and writes the
                    // snapshot value directly, provided both the current and requested values
                    // parse as EffectivePowerMode ignoring case.
                    if (isSnapshot)
                    {
                        var powerEpp = GetSetting("IPowerManager.Settings.EPP");
                        if (string.IsNullOrEmpty(powerEpp) || !Enum.TryParse(powerEpp, ignoreCase: true, out EffectivePowerMode currentSetting))
                        {
                            return KnobStatus.Failed;
                        }

                        if (string.IsNullOrEmpty(value?.ToString()) || !Enum.TryParse(value.ToString(), ignoreCase: true, out EffectivePowerMode snapshotSetting))
                        {
                            return KnobStatus.Failed;
                        }

                        if (currentSetting == snapshotSetting)
                        {
                            return KnobStatus.Success;
                        }

                        _Logger.Info($"{nameof(SetKnob)}: Restore snapshot value of EPP to {snapshotSetting}");

                        // Written as the enum value, and LastPowerEPP is not updated on this path.
                        return SetSetting("IPowerManager.Settings.EPP", snapshotSetting);
                    }

                    // The live path ignores value and picks the target EPP from the thermal mode.
                    // Example: on battery at 0.45 the percentage is 45, at or below 50, so the
                    // request fails; on AC any charge level passes.
                    var currentBatteryLife = _GetBatteryLifePercent.Invoke() * 100;
                    var isCurrentActiveSupply = _IsSystemPluggedIn.Invoke();
                    if (!isCurrentActiveSupply && currentBatteryLife <= 50)
                    {
                        _Logger.Info($"{nameof(SetKnob)}: Current power state is {(isCurrentActiveSupply ? "AC" : "DC")}, and current battery life percentage is {currentBatteryLife}");
                        return KnobStatus.Failed;
                    }

                    ThermalModeEnum? ustt;
                    try
                    {
                        // A null router or power management service leaves ustt null, which is
                        // handled like a missing thermal mode.
                        ustt = AppPerformance.Instance.CommandRouter?.Get<IPowerManagement>()?.GetUsttInformation().CurrentThermalMode;
                        if (!ustt.HasValue)
                        {
                            _Logger.Info($"{nameof(SetKnob)}: Invalid Ustt information table");
                            return KnobStatus.Failed;
                        }
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error($"{nameof(SetKnob)}: Get Ustt information table failed ", ex);
                        return KnobStatus.Failed;
                    }

                    // The current EPP must parse as EffectivePowerMode; its original text, not the
                    // parsed value, is what gets stored in LastPowerEPP.
                    var currentEpp = GetSetting("IPowerManager.Settings.EPP");
                    if (string.IsNullOrEmpty(currentEpp) || !Enum.TryParse(currentEpp, ignoreCase: true, out EffectivePowerMode epp))
                    {
                        return KnobStatus.Failed;
                    }

                    _Logger.Info($"{nameof(SetKnob)}: Current USTT/EPP values are {ustt}/{epp}");
                    // Already aligned pairs are OptimizedPerformance with Efficiency10, and
                    // BatteryOptimized with Efficiency0 or Efficiency10; these return Success
                    // without writing.
                    if ((ustt == ThermalModeEnum.OptimizedPerformance && epp == EffectivePowerMode.Efficiency10) ||
                        (ustt == ThermalModeEnum.BatteryOptimized && (epp == EffectivePowerMode.Efficiency0 || epp == EffectivePowerMode.Efficiency10)))
                    {
                        _Logger.Debug($"{nameof(SetKnob)}: Current USTT/EPP values are already aligned");
                        return KnobStatus.Success;
                    }
                    else if (ustt != ThermalModeEnum.OptimizedPerformance && ustt != ThermalModeEnum.BatteryOptimized)
                    {
                        // Any thermal mode other than the two handled ones is refused.
                        return KnobStatus.Failed;
                    }

                    // Only PerformanceFavorPerformance or Efficiency0 may be replaced; with the
                    // aligned check above, BatteryOptimized reaches the write only from
                    // PerformanceFavorPerformance, while OptimizedPerformance reaches it from
                    // either.
                    if (epp is not EffectivePowerMode.PerformanceFavorPerformance and not EffectivePowerMode.Efficiency0)
                    {
                        return KnobStatus.Failed;
                    }

                    // A missing or unparseable persona is treated as Persona.Max, which lets the
                    // change proceed.
                    if (!Enum.TryParse(GetSetting("IBatteryExtender.CurrentPersona"), true, out Persona currentPersona))
                    {
                        currentPersona = Persona.Max;
                    }

                    // Only the Max, MaxBattery and None personas allow the change.
                    if (currentPersona != Persona.Max && currentPersona != Persona.MaxBattery && currentPersona != Persona.None)
                    {
                        _Logger.Debug($"{nameof(SetKnob)}: Current persona value is {currentPersona}");
                        return KnobStatus.Failed;
                    }

                    var result = KnobStatus.Failed;
                    if (ustt != null)
                    {
                        // Example: OptimizedPerformance with current Efficiency0 writes
                        // Efficiency10; BatteryOptimized with current PerformanceFavorPerformance
                        // writes Efficiency0.
                        switch (ustt.Value)
                        {
                            case ThermalModeEnum.OptimizedPerformance:
                                result = SetSetting("IPowerManager.Settings.EPP", EffectivePowerMode.Efficiency10);
                                break;
                            case ThermalModeEnum.BatteryOptimized:
                                result = SetSetting("IPowerManager.Settings.EPP", EffectivePowerMode.Efficiency0);
                                break;
                        }
                    }

                    // Success and Reboot both record the pre-change EPP text, which
                    // RevertToLastKnobs parses and restores later.
                    if (result != KnobStatus.Failed)
                    {
                        PersistentSettings.LastPowerEPP = currentEpp;
                    }

                    return result;

                default:
                    _Logger.Warn("SetKnob: Unsupported knob " + knobName);
                    break;
            }

            return KnobStatus.Failed;
        }

        /// <inheritdoc cref="IKnobAppPerformance.HasConflict(string, object, object)"/>
        public static bool HasConflict(string knobKey, object value1, object value2)
        {
            switch (knobKey)
            {
                case "Processor.HyperThreading":
                case "Processor.CpuCores":
                case "Processor.NUMA":
                case "Processor.TurboBoost":
                case "Storage.SuperFetch":
                case "Storage.CacheVMEM":
                case "Storage.MemoryCompression":
                case "Storage.PageCombining":
                case "Graphics.NvidiaVSync":
                case "Graphics.NvidiaPerfMode":
                case "Graphics.AtiVSync":
                case "System.PowerPlan":
                case "System.EPP":
                    // Case-insensitive text comparison: "Enabled" and "enabled" do not conflict
                    // and two nulls do not conflict, but null against any non-null value, even an
                    // empty string, does.
                    return !string.Equals(value1?.ToString(), value2?.ToString(), StringComparison.OrdinalIgnoreCase);

                default:
                    // System.ProcessPriority and unknown keys are logged and reported as no
                    // conflict.
                    _Logger.Warn("HasConflict: Unsupported knob " + knobKey);
                    break;
            }

            return false;
        }

        /// <inheritdoc cref="IKnobAppPerformance.RevertToLastKnobs()"/>
        public static void RevertToLastKnobs()
        {
            _Logger.Debug($"{nameof(RevertToLastKnobs)}: Reverting for the partial knobs");
            // Without a router or settings service nothing is restored.
            var settings = AppPerformance.Instance.CommandRouter?.Get<ISettings>();
            if (settings == null)
            {
                return;
            }

            var nVSync = GetSetting("IDiscreteGraphics.Settings.NvidiaVSync");
            var nLastVSync = (string)PersistentSettings.LastNvidiaVSync;
            // Restores only when a stored value exists, differs from the current one by exact
            // case-sensitive comparison, and is not "OFF"; a stored "OFF" is left unrestored.
            if (!string.IsNullOrEmpty(nLastVSync) && !string.Equals(nVSync, nLastVSync) && !string.Equals(VSYNC_OFF, nLastVSync))
            {
                _Logger.Info("RevertToLastKnobs: Restore original NvidiaVSync setting " + nLastVSync);
                SetSetting("IDiscreteGraphics.Settings.NvidiaVSync", nLastVSync);
            }

            var aVSync = GetSetting("IDiscreteGraphics.Settings.AtiVSync");
            var aLastVSync = (string)PersistentSettings.LastAtiVSync;
            if (!string.IsNullOrEmpty(aLastVSync) && !string.Equals(aVSync, aLastVSync) && !string.Equals(VSYNC_OFF, aLastVSync))
            {
                _Logger.Info("RevertToLastKnobs: Restore original AtiVSync setting " + aLastVSync);
                SetSetting("IDiscreteGraphics.Settings.AtiVSync", aLastVSync);
            }

            var settingName = new SettingsName("IPowerManager.Settings.EPP");
            // EPP is read through ISettings directly rather than GetSetting, so the item-list
            // check and exception handling of GetSetting do not apply here.
            var powerEpp = settings.GetValue(settingName).ToString();
            var lastPowerEpp = (string)PersistentSettings.LastPowerEPP;
            // The stored text must parse as EffectivePowerMode, ignoring case; an unparseable
            // value is skipped.
            if (!string.IsNullOrEmpty(lastPowerEpp) && !string.Equals(powerEpp, lastPowerEpp) && Enum.TryParse(lastPowerEpp, true, out EffectivePowerMode epp))
            {
                _Logger.Info("RevertToLastKnobs: Restore original PowerEPP setting " + lastPowerEpp);
                // The result of this write is not checked.
                settings.SetValue(settingName, epp);
            }
        }

        /// <summary>
        /// Map settings result to thr beneath status code.
        /// </summary>
        /// <param name="result">The setting result</param>
        /// <returns>The status code KnobStatus.</returns>
        private static KnobStatus GetKnobStatusFromSettingResult(Result result)
        {
            // ChangeRequiresReboot becomes Reboot and any other success state becomes Success; a
            // result of any other type, or null, becomes Failed.
            if (result is SuccessChangeResult success)
            {
                return success.State == ValueSetState.ChangeRequiresReboot ? KnobStatus.Reboot : KnobStatus.Success;
            }

            return KnobStatus.Failed;
        }

        /// <summary>
        /// Send AppPerformance-specific Reboot Required toast for setting changes
        /// (because framework doesn't know to send AppPerformance-specific info)
        /// </summary>
        private static void SendAppPerformanceRebootToast()
        {
            // The toast is built from a reboot template for "IAppPerformance" and queued through
            // the IToast service before the client refresh below.
            var template = new RebootRequiredTemplate("IAppPerformance");
            var toast = AppPerformance.Instance.CommandRouter.Get<IToast>();
            var model = template.ToToast();

            toast.Add(model);

            // We want AppPerformance to notify UI "as soon as possible" about the updated settings. If we don't, per timestamp caching algorithm
            // used in the UI, the UI may not be notified as soon as possible.
            AppPerformance.NotifyClientRefresh();
        }
    }
}
