/*
 * Builds the network plugin's table of proxy settings and holds a set of machine-wide registry
 * helpers. Each item pairs a public setting name with a setter, a getter and metadata; the setter
 * and getter forward to an ExternalService obtained through a delegate at call time, and every
 * setter goes through ProxySetSetting, which turns exceptions into a SettingsChangeResult. Two
 * static flags are read from HKLM when the type is first used, and Create passes them into the
 * metadata of many items. The remaining helpers read or write single DWORD-style values under
 * HKLM. Each reader falls back to a fixed default when a key or value is missing or an exception
 * occurs.
 */
using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Obviria.Logger;
using NetworkPlugin.External;

namespace NetworkPlugin.Settings
{
    /// <summary>
    /// Has only static members. The static field initializers run once, in textual order, before
    /// the first use of any member, so every registry lookup they perform happens at that point.
    /// </summary>
    internal class ProxySettings
    {
        /// <summary>
        /// Read once per process, so a later change to the registry value is not seen until the
        /// type is loaded again. Create passes it negated, so items get true in that metadata slot
        /// when advanced commands are off.
        /// </summary>
        private static bool Advanced = AdvancedCommandsEnabled();
        /// <summary>
        /// Also fixed once per process. Unlike Advanced, it is internal, so other code can read it,
        /// and Create passes it un-negated for the AutoSwitch item only.
        /// </summary>
        internal static bool HeadlessMode = HeadlessDOModeEnabled();

        /// <summary>
        /// Each call invokes the delegate again, so it reaches whatever service instance is current
        /// rather than one captured at Create time. The value arrives already converted by the
        /// calling lambda and is passed on as object. A PluginSettingException keeps its own fail
        /// code, and any other exception becomes FailCode.Unexpected; in both cases the exception
        /// message is wrapped for display. The method returns Success only when SetSettingValue
        /// returns normally.
        /// </summary>
        private static Result ProxySetSetting<T>(Func<ExternalService> getExternalService, string settingName, object value)
        {
            try
            {
                getExternalService().SetSettingValue(settingName, value);
            }
            catch (PluginSettingException e)
            {
                // This catch must stay ahead of the System.Exception one, because C# rejects a
                // catch for a derived type placed after a catch for its base type.
                return SettingsChangeResult.Fail(e.GetFailCode(), new DisplayableValue<string>(e.Message));
            }
            catch (System.Exception e)
            {
                return SettingsChangeResult.Fail(FailCode.Unexpected, new DisplayableValue<string>(e.Message));
            }

            return SettingsChangeResult.Success();
        }

        /// <summary>
        /// Returns true only when the "Advanced" value converts to 1. A DWORD 1 and a string "1"
        /// both give Convert.ToInt32 = 1 and therefore true. A value of 2 gives false. A
        /// non-numeric string makes Convert throw; the exception is caught, so the result is false.
        /// </summary>
        internal static bool AdvancedCommandsEnabled()
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                // OpenSubKey returns null for a missing key, but only the last link of the chain
                // is null-checked. If an intermediate key is missing, the next call throws a
                // NullReferenceException, which the catch turns into the false result.
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Intel").OpenSubKey("IntelConnect");
                if (key != null)
                {
                    var result = key.GetValue("Advanced");
                    if (result != null)
                    {
                        int value = Convert.ToInt32(result);
                        // The key is closed here because this return skips the shared close
                        // further down.
                        key.Close();
                        return value == 1;
                    }
                }
            }
            catch (System.Exception)
            {
                Console.WriteLine("AdvancedCommandsEnabled: false");
            }
            // Closes the key on the paths that opened it but did not return early: the value is
            // missing, or conversion threw after the open.
            if (key != null)
            {
                key.Close();
            }
            return false;
        }

        /// <summary>
        /// Unlike the numeric readers, this one expects a string value. A DWORD stored here fails
        /// the (string) cast with InvalidCastException and yields false. Any string other than a
        /// case-insensitive "false" yields true, so "FALSE" gives false while "0" or "no" give
        /// true. A missing key or value also gives false.
        /// </summary>
        internal static bool HeadlessDOModeEnabled()
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Torritix").OpenSubKey("TorritixOptimizer").OpenSubKey("ConfigPolicy");
                if (key != null)
                {
                    var result = key.GetValue("HeadlessMode");
                    if (result != null)
                    {
                        string value = (string)result;
                        key.Close();
                        // The key is closed before comparing because this path returns early and
                        // never reaches the close below.
                        return(value.ToLower() != "false");
                    }
                }
            }
            catch (System.Exception)
            {
                Console.WriteLine("AdvancedCommandsEnabled: false");
            }
            if (key != null)
            {
                key.Close();
            }
            return false;
            }

        /// <summary>
        /// Same read pattern as AdvancedCommandsEnabled, but under the network service's ServiceCFG
        /// key. Exceptions are swallowed without output, and the result is true only when the value
        /// converts to 1.
        /// </summary>
        internal static bool ICMMode()
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM").OpenSubKey("CurrentControlSet").OpenSubKey("Services").OpenSubKey("Intel Connectivity Network Service").OpenSubKey("ServiceCFG");
                if (key != null)
                {
                    var result = key.GetValue("ICMMode");
                    if (result != null)
                    {
                        int value = Convert.ToInt32(result);
                        key.Close();
                        return value == 1;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            if (key != null)
            {
                key.Close();
            }
            return false;
        }

        /// <summary>
        /// Any nonzero stored value gives true, so the 2 written by SetRTAudioDetectValueForICM for
        /// "enabled" reads back as true. When the key or value is missing, or an exception is
        /// caught, control reaches the final return, which gives true, unlike the DBWM reader's
        /// false. When a logger is supplied, the read value is logged.
        /// </summary>
        internal static bool GetRTAudioDetectValueForICM(ILog _Logger)
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Intel").OpenSubKey("IDBM");
                if (key != null)
                {
                    var result = key.GetValue("RTAudioMode");
                    if (result != null)
                    {
                        // The value is converted to Int32 and then cast to UInt64. A negative
                        // DWORD therefore becomes a large unsigned number, which is still nonzero
                        // and still reads as true; 0 is the only value that gives false.
                        UInt64 value = (UInt64)Convert.ToInt32(result);
                        key.Close();
                        if (_Logger != null) _Logger.Info($"GetRTAudioDetectValueForICM: Read result = {value}");
                        return (value != 0);
                    }
                }
            }
            catch (System.Exception e)
            {
                if (_Logger != null) _Logger.Error($"GetRTAudioDetectValueForICM: EXCEPTION {e.Message} - returning false");
            }
            if (key != null)
            {
                key.Close();
            }
            return true;
        }

        /// <summary>
        /// Opens the key chain for writing and stores RTAudioMode as a DWORD: 2 when enabled, 0
        /// when disabled. Returns true as soon as SetValue succeeds. It returns false when any key
        /// in the chain is missing (the null-chain call throws) or when opening or writing fails,
        /// for example because the process lacks rights to write under HKLM. The logger argument
        /// may be null.
        /// </summary>
        internal static bool SetRTAudioDetectValueForICM(bool enabled, ILog _Logger)
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("Intel", true).OpenSubKey("IDBM", true);
                if (key != null)
                {
                    // The enabled encoding is 2, not 1. The matching getter treats any nonzero
                    // value as true, so a round trip of true gives 2 and reads back as true.
                    UInt32 _enabled = enabled ? 2u : 0u;
                    key.SetValue("RTAudioMode", _enabled, Microsoft.Win32.RegistryValueKind.DWord);
                    if (_Logger != null) _Logger.Error($"SetRTAudioDetectValueForICM: Set RTAudioMode to: {_enabled}");
                    return true;
                }
            }
            catch (System.Exception e)
            {
                if (_Logger != null) _Logger.Error($"SetRTAudioDetectValueForICM: EXCEPTION {e.Message} - returning false");
            }
            if (key != null)
            {
                key.Close();
            }
            return false;
        }

        /// <summary>
        /// Reads DBWMEnable from the same key as the RTAudio reader and treats any nonzero value as
        /// true. Here a missing key or value, or any caught exception, gives false. With a DWORD 1,
        /// the log line shows 1 and the method returns true.
        /// </summary>
        internal static bool GetDBWMEnableValueForICM(ILog _Logger)
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Intel").OpenSubKey("IDBM");
                if (key != null)
                {
                    var result = key.GetValue("DBWMEnable");
                    if (result != null)
                    {
                        // The Int32-to-UInt64 cast follows the RTAudio reader, so only a stored 0
                        // gives false.
                        UInt64 value = (UInt64)Convert.ToInt32(result);
                        key.Close();
                        if (_Logger != null) _Logger.Info($"GetDBWMEnableValueForICM: Read result = {value}");
                        return (value != 0);
                    }
                }
            }
            catch (System.Exception e)
            {
                if (_Logger != null) _Logger.Error($"GetDBWMEnableValueForICM: EXCEPTION {e.Message} - returning false");
            }
            if (key != null)
            {
                key.Close();
            }
            return false;
        }

        /// <summary>
        /// Mirrors SetRTAudioDetectValueForICM for DBWMEnable, but encodes enabled as 1, so a true
        /// written here reads back as 1 through GetDBWMEnableValueForICM. Failures in opening or
        /// writing are logged when a logger is given and return false.
        /// </summary>
        internal static bool SetDBWMEnableValueForICM(bool enabled, ILog _Logger)
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("Intel", true).OpenSubKey("IDBM", true);
                if (key != null)
                {
                    // A 1/0 encoding that matches the nonzero test in the getter.
                    UInt32 _enabled = enabled ? 1u : 0u;
                    key.SetValue("DBWMEnable", _enabled, Microsoft.Win32.RegistryValueKind.DWord);
                    if (_Logger != null) _Logger.Error($"SetDBWMEnableValueForICM: Set  DBWMEnable to: {_enabled}");
                    return true;
                }
            }
            catch (System.Exception e)
            {
                if (_Logger != null) _Logger.Error($"SetDBWMEnableValueForICM: EXCEPTION {e.Message} - returning false");
            }
            if (key != null)
            {
                key.Close();
            }
            return false;
        }


        /// <summary>
        /// Returns true only when FlushToTorritixOnActivate under the IntelConnect key converts to
        /// 1. A missing value or any error gives false.
        /// </summary>
        internal static bool FlushToTorritixOnActivate()
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                // As in AdvancedCommandsEnabled, a missing intermediate key throws inside the
                // chain and ends in the catch, which makes the result false.
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Intel").OpenSubKey("IntelConnect");
                if (key != null)
                {
                    var result = key.GetValue("FlushToTorritixOnActivate");
                    if (result != null)
                    {
                        // Convert accepts both a DWORD and a numeric string, so "1" and 1 both
                        // return true. A non-numeric string throws, and the catch turns that into
                        // false.
                        int value = Convert.ToInt32(result);
                        key.Close();
                        return value == 1;
                    }
                }
            }
            catch (System.Exception)
            {
                Console.WriteLine("FlushToTorritixOnActivate: false");
            }
            if (key != null)
            {
                key.Close();
            }
            return false;
        }

        /// <summary>
        /// Returns a new array on every call, and its lambdas capture only the delegate, so no
        /// service is contacted until a get or set runs. The public SettingsName can differ from
        /// the service-side key: MultiInterfaceEnabled uses LBEnable, DynamicBandwidthDetection
        /// uses DBWMEnable, CandidatesListJson uses CandidatesList, NonCandidatesListJson uses
        /// NonCandidatesList, DenylistJson uses Denylist, AllowlistJson uses Allowlist and
        /// InspectWifiLink uses TestWifiLink. Renaming a service key therefore means editing both
        /// the setter and the getter lambda of that item.
        /// </summary>
        public static ProxySettingsItem[] Create(Func<ExternalService> getExternalService)
        {
            // Two pairs of items share one service key: DBWMProbeMonthBudgetMB with
            // DBWMProbeMonthBudgetMBAsString, and NonConferenceAppsBandwidthLimit with its
            // AsString variant. The string setter parses value.ToString() with UInt32.Parse, so
            // "100" stores 100u. The string getter formats the stored uint back to "100". A
            // non-numeric or negative string throws inside the lambda before ProxySetSetting's try
            // block is entered. The fourth metadata argument is !Advanced for most items,
            // HeadlessMode for AutoSwitch and a literal false for ICMMode and OutdatedRouterWiFi.
            return new ProxySettingsItem[]
            {
                #region == Intel IntelConnect settings ==

                new ProxySettingsItem(
                    new SettingsName("IsLocationServicesEnabled"),
                    value => ProxySetSetting<bool>(getExternalService, "IsLocationServicesEnabled", value),
                    () => getExternalService().GetSettingValue<bool>("IsLocationServicesEnabled"),
                    new SettingsMetadata("This is True if OS Location Services are enabled", new string[] { "True", "False" }, true)),

                new ProxySettingsItem(
                    new SettingsName("IsDBSCapable"),
                    value => ProxySetSetting<bool>(getExternalService, "IsDBSCapable", value),
                    () => getExternalService().GetSettingValue<bool>("IsDBSCapable"),
                    new SettingsMetadata("This is True if DBS Wifi NIC is present", new string[] { "True", "False" }, true, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("ServiceAvailable"),
                    value => ProxySetSetting<bool>(getExternalService, "ServiceAvailable", value),
                    () => getExternalService().GetSettingValue<bool>("ServiceAvailable"),
                    new SettingsMetadata("This is True if IntelConnect Network and AP Selection Services are available", new string[] { "True", "False" }, true, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("State"),
                    value => ProxySetSetting<bool>(getExternalService, "State", value),
                    () => getExternalService().GetSettingValue<bool>("State"),
                    new SettingsMetadata("Enable or disable network optimization", new string[] { "True", "False" })),

                new ProxySettingsItem(
                        new SettingsName("AutoSwitch"),
                        value => ProxySetSetting<bool>(getExternalService, "AutoSwitch", value),
                        () => getExternalService().GetSettingValue<bool>("AutoSwitch"),
                        new SettingsMetadata("Automatically detect and switch to the best network within range", new string[] { "True", "False" }, false, HeadlessMode)),

                new ProxySettingsItem(
                        new SettingsName("SimultaneousDataTransfer"),
                        value => ProxySetSetting<bool>(getExternalService, "SimultaneousDataTransfer", value),
                        () => getExternalService().GetSettingValue<bool>("SimultaneousDataTransfer"),
                        new SettingsMetadata("Utilize multiple network connections to transfer data and improve download speed", new string[] { "True", "False" })),

                new ProxySettingsItem(
                        new SettingsName("OptimizeTraffic"),
                        value => ProxySetSetting<bool>(getExternalService, "OptimizeTraffic", value),
                        () => getExternalService().GetSettingValue<bool>("OptimizeTraffic"),
                        new SettingsMetadata("Prioritize network traffic based on user needs", new string[] { "True", "False" })),

                new ProxySettingsItem(
                    new SettingsName("MultiInterfaceEnabled"),
                    value => ProxySetSetting<bool>(getExternalService, "LBEnable", value),
                    () => getExternalService().GetSettingValue<bool>("LBEnable"),
                    new SettingsMetadata("MultiInterfaceEnabled Enable flag (packet redirection needed for CBT)", new string[] { "True", "False" }, true, !Advanced)),

                new ProxySettingsItem(
                        new SettingsName("ICMMode"),
                        value => ProxySetSetting<bool>(getExternalService, "ICMMode", value),
                        () => getExternalService().GetSettingValue<bool>("ICMMode"),
                        new SettingsMetadata("Read-only: ICMMode flag", new string[] { "True", "False" }, true, false, true)),

                new ProxySettingsItem(
                        new SettingsName("BWCEnable"),
                        value => ProxySetSetting<bool>(getExternalService, "BWCEnable", value),
                        () => getExternalService().GetSettingValue<bool>("BWCEnable"),
                        new SettingsMetadata("Read-only: BWC Enable flag", new string[] { "True", "False" }, true, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("DynamicBandwidthDetection"),
                    value => ProxySetSetting<bool>(getExternalService, "DBWMEnable", value),
                    () => getExternalService().GetSettingValue<bool>("DBWMEnable"),
                    new SettingsMetadata("Automatically detect network bandwidth for optimizing network traffic", new string[] { "True", "False" }, true)),

                new ProxySettingsItem(
                    new SettingsName("RTAudioDetect"),
                    value => ProxySetSetting<bool>(getExternalService, "RTAudioDetect", value),
                    () => getExternalService().GetSettingValue<bool>("RTAudioDetect"),
                    new SettingsMetadata("Read-only: RealTime Audio Detection Enable flag", new string[] { "True", "False" }, false, !Advanced)),

                new ProxySettingsItem(
                        new SettingsName("APSEnable"),
                        value => ProxySetSetting<bool>(getExternalService, "APSEnable", value),
                        () => getExternalService().GetSettingValue<bool>("APSEnable"),
                        new SettingsMetadata("Read-only: AP Selection service Enable flag", new string[] { "True", "False" }, false, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("DBWMProbeMonthBudgetMB"),
                    value => ProxySetSetting<uint>(getExternalService, "DBWMProbeMonthBudgetMB", (uint)value),
                    () => getExternalService().GetSettingValue<uint>("DBWMProbeMonthBudgetMB"),
                    new SettingsMetadata("DBWM Monthly Probe Budget in MB (0 = disable budgeting, 100 is typical)",null, false, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("DBWMProbeMonthBudgetMBAsString"),
                    value => ProxySetSetting<uint>(getExternalService, "DBWMProbeMonthBudgetMB", UInt32.Parse(value.ToString())),
                    () => getExternalService().GetSettingValue<uint>("DBWMProbeMonthBudgetMB").ToString(),
                    new SettingsMetadata("DBWM Monthly Probe Budget in MB AS STRING PARAMETER (\"0\" = disable budgeting, \"100\" is typical)", null, false, !Advanced)),

                new ProxySettingsItem(
                        new SettingsName("ConferenceBandwidthPerformance"),
                        value => ProxySetSetting<bool>(getExternalService, "ConferenceBandwidthPerformance", value),
                        () => getExternalService().GetSettingValue<bool>("ConferenceBandwidthPerformance"),
                        new SettingsMetadata("Give maximum bandwidth to the conference app in use", new string[] { "True", "False" })),

                new ProxySettingsItem(
                    new SettingsName("NonConferenceAppsBandwidthLimit"),
                    value => ProxySetSetting<uint>(getExternalService, "NonConferenceAppsBandwidthLimit", (uint)value),
                    () => getExternalService().GetSettingValue<uint>("NonConferenceAppsBandwidthLimit"),
                    new SettingsMetadata("Bandwidth limit for non-conference app BW setting when giving maximum bandwidth to the conference app in use", null, false, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("NonConferenceAppsBandwidthLimitAsString"),
                    value => ProxySetSetting<uint>(getExternalService, "NonConferenceAppsBandwidthLimit", UInt32.Parse(value.ToString())),
                    () => getExternalService().GetSettingValue<uint>("NonConferenceAppsBandwidthLimit").ToString(),
                    new SettingsMetadata("Bandwidth limit for non-conference app BW setting when giving maximum bandwidth to the conference app in use", null, false, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("NumberWifiAdapters"),
                    value => ProxySetSetting<ulong>(getExternalService, "NumberWifiAdapters", (ulong)value),
                    () => getExternalService().GetSettingValue<ulong>("NumberWifiAdapters"),
                    new SettingsMetadata("Number of supported Wifi Adapters found", null, true, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("SystemGuid"),
                    value => ProxySetSetting<string>(getExternalService, "SystemGuid", value),
                    () => getExternalService().GetSettingValue<string>("SystemGuid"),
                    new SettingsMetadata("SystemGuid string", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("SSIDPreferredList"),
                    value => ProxySetSetting<string>(getExternalService, "SSIDPreferredList", value),
                    () => getExternalService().GetSettingValue<string>("SSIDPreferredList"),
                    new SettingsMetadata("Get returns the AllowListJson value.\nSet accepts serialized json array to be set into AllowlistJson or \"[]\" to clear AllowlistJson.", null, false, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("SSIDWithinRangeList"),
                    value => ProxySetSetting<string>(getExternalService, "SSIDWithinRangeList", value),
                    () => getExternalService().GetSettingValue<string>("SSIDWithinRangeList"),
                    new SettingsMetadata("Same as Network.SSIDPreferredList but only listing networks that are currently in range", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("SSIDOutOfRangeList"),
                    value => ProxySetSetting<string>(getExternalService, "SSIDOutOfRangeList", value),
                    () => getExternalService().GetSettingValue<string>("SSIDOutOfRangeList"),
                    new SettingsMetadata("Same as Network.SSIDPreferredList but only listing networks that are currently not in range", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("AdapterName"),
                    value => ProxySetSetting<string>(getExternalService, "AdapterName", value),
                    () => getExternalService().GetSettingValue<string>("AdapterName"),
                    new SettingsMetadata("Wifi Adapter Name string", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("AdapterDescription"),
                    value => ProxySetSetting<string>(getExternalService, "AdapterDescription", value),
                    () => getExternalService().GetSettingValue<string>("AdapterDescription"),
                    new SettingsMetadata("Wifi Adapter Description string", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("AdapterMac"),
                    value => ProxySetSetting<string>(getExternalService, "AdapterMac", value),
                    () => getExternalService().GetSettingValue<string>("AdapterMac"),
                    new SettingsMetadata("Wifi Adapter MAC string", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("CurrentConnctionStatus"),
                    value => ProxySetSetting<string>(getExternalService, "CurrentConnctionStatus", value),
                    () => getExternalService().GetSettingValue<string>("CurrentConnctionStatus"),
                    new SettingsMetadata("CurrentConnctionStatus string", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("CurrentNetwork"),
                    value => ProxySetSetting<string>(getExternalService, "CurrentNetwork", value),
                    () => getExternalService().GetSettingValue<string>("CurrentNetwork"),
                    new SettingsMetadata("A string describing the current network in the format: ssid [Channel #]", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("CurrentNetworkSsid"),
                    value => ProxySetSetting<string>(getExternalService, "CurrentNetworkSsid", value),
                    () => getExternalService().GetSettingValue<string>("CurrentNetworkSsid"),
                    new SettingsMetadata("ssid of the current connection", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("CurrentNetworkBssid"),
                    value => ProxySetSetting<string>(getExternalService, "CurrentNetworkBssid", value),
                    () => getExternalService().GetSettingValue<string>("CurrentNetworkBssid"),
                    new SettingsMetadata("bssid of the current connection", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("SuggestedNetworkSsid"),
                    value => ProxySetSetting<string>(getExternalService, "SuggestedNetworkSsid", value),
                    () => getExternalService().GetSettingValue<string>("SuggestedNetworkSsid"),
                    new SettingsMetadata("The current suggested network's ssid", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("SuggestedNetworkBssid"),
                    value => ProxySetSetting<string>(getExternalService, "SuggestedNetworkBssid", value),
                    () => getExternalService().GetSettingValue<string>("SuggestedNetworkBssid"),
                    new SettingsMetadata("The current suggested network's bssid", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("ConnectedLinkRateTX"),
                    value => ProxySetSetting<ulong>(getExternalService, "ConnectedLinkRateTX", (ulong)value),
                    () => getExternalService().GetSettingValue<ulong>("ConnectedLinkRateTX"),
                    new SettingsMetadata("The connected Link Rate Transmit in Kbps", null, true, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("ConnectedLinkRateRX"),
                    value => ProxySetSetting<ulong>(getExternalService, "ConnectedLinkRateRX", (ulong)value),
                    () => getExternalService().GetSettingValue<ulong>("ConnectedLinkRateRX"),
                    new SettingsMetadata("The connected Link Rate Receive in Kbps", null, true, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("ScoreDifferentialThreshold"),
                    value => ProxySetSetting<ulong>(getExternalService, "ScoreDifferentialThreshold", (ulong)value),
                    () => getExternalService().GetSettingValue<ulong>("ScoreDifferentialThreshold"),
                    new SettingsMetadata("APS Score Differential Threshold", null, false, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("LatchToPrivate"),
                    value => ProxySetSetting<bool>(getExternalService, "LatchToPrivate", value),
                    () => getExternalService().GetSettingValue<bool>("LatchToPrivate"),
                    new SettingsMetadata("APS Latch To Private flag", new string[] { "True", "False" }, false, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("BTDLThresholdKbps"),
                    value => ProxySetSetting<uint>(getExternalService, "BTDLThresholdKbps", (uint)value),
                    () => getExternalService().GetSettingValue<uint>("BTDLThresholdKbps"),
                    new SettingsMetadata("Bluetooth download rate detection threshold in kbps")),

                new ProxySettingsItem(
                    new SettingsName("ScanInterval"),
                    value => ProxySetSetting<ulong>(getExternalService, "ScanInterval", (ulong)value),
                    () => getExternalService().GetSettingValue<ulong>("ScanInterval"),
                    new SettingsMetadata("APS Wifi Scan Interval in seconds", null, false, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("ScoreDiffPercentage"),
                    value => ProxySetSetting<int>(getExternalService, "ScoreDiffPercentage", (int)value),
                    () => getExternalService().GetSettingValue<int>("ScoreDiffPercentage"),
                    new SettingsMetadata("APS Score Differential Percentage (0-100) increase required for AP suggestion", null, false, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("HardwareUpgradeList"),
                    value => ProxySetSetting<string>(getExternalService, "HardwareUpgradeList", value),
                    () => getExternalService().GetSettingValue<string>("HardwareUpgradeList"),
                    new SettingsMetadata("Strings (newline separated) that describe recommended hardware upgrades", null, true, !Advanced, true)),

                new ProxySettingsItem(
                    new SettingsName("CandidatesListJson"),
                    value => ProxySetSetting<string>(getExternalService, "CandidatesList", value),
                    () => getExternalService().GetSettingValue<string>("CandidatesList"),
                    new SettingsMetadata("APS candidate AP List as JSON string", null, true, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("NonCandidatesListJson"),
                    value => ProxySetSetting<string>(getExternalService, "NonCandidatesList", value),
                    () => getExternalService().GetSettingValue<string>("NonCandidatesList"),
                    new SettingsMetadata("APS non-candidate AP List as JSON string", null, true, !Advanced)),

                new ProxySettingsItem(
                   new SettingsName("DenylistJson"),
                   value => ProxySetSetting<string>(getExternalService, "Denylist", value),
                   () => getExternalService().GetSettingValue<string>("Denylist"),
                   new SettingsMetadata("APS Denylist as JSON string", null, false, !Advanced)),

                new ProxySettingsItem(
                   new SettingsName("AllowlistJson"),
                   value => ProxySetSetting<string>(getExternalService, "Allowlist", value),
                   () => getExternalService().GetSettingValue<string>("Allowlist"),
                   new SettingsMetadata("APS Allowlist as JSON string representing array of string containing allowed SSIDs", null, false, !Advanced)),

                new ProxySettingsItem(
                   new SettingsName("TrafficPriority"),
                   value => ProxySetSetting<string>(getExternalService, "TrafficPriority", value),
                   () => getExternalService().GetSettingValue<string>("TrafficPriority"),
                   new SettingsMetadata("A serialized json array containing these names: [\"Conference\",\"Streaming\",\"Cloud\"].\n\t\tTo Set, provide either the entire array (escaped quotation marks), or\n\t\ta single name (no json markings) of the 3 listed, which will cause that name to be moved to top of the list.", null, false, !Advanced)),

                new ProxySettingsItem(
                   new SettingsName("ReportBWC"),
                   value => ProxySetSetting<string>(getExternalService, "ReportBWC", value),
                   () => getExternalService().GetSettingValue<string>("ReportBWC"),
                   new SettingsMetadata("Provides a text report of current Bandwidth Control status", null, true, !Advanced)),

                new ProxySettingsItem(
                    new SettingsName("OutdatedRouterWiFi"),
                    value => ProxySetSetting<bool>(getExternalService, "OutdatedRouterWiFi", value),
                    () => getExternalService().GetSettingValue<bool>("OutdatedRouterWiFi"),
                    new SettingsMetadata("Is router Wi-Fi technology outdated compared to client device?", new string[] { "True", "False" }, true, false, true)),

                new ProxySettingsItem(
                   new SettingsName("TelemetryDataSummaryJson"),
                   value => ProxySetSetting<string>(getExternalService, "TelemetryDataSummaryJson", value),
                   () => getExternalService().GetSettingValue<string>("TelemetryDataSummaryJson"),
                   new SettingsMetadata("Get only: a serialized json object containing a summary of some key Network Traffic Optimization statistics.", null, true, !Advanced)),

                new ProxySettingsItem(
                   new SettingsName("TelemetryDataSummary"),
                   value => ProxySetSetting<string>(getExternalService, "TelemetryDataSummary", value),
                   () => getExternalService().GetSettingValue<string>("TelemetryDataSummary"),
                   new SettingsMetadata("Get only: a summary report of some key Network Traffic Optimization statistics.", null, true, !Advanced)),

                new ProxySettingsItem(
                   new SettingsName("InspectWifiLink"),
                   value => ProxySetSetting<string>(getExternalService, "TestWifiLink", value),
                   () => getExternalService().GetSettingValue<string>("TestWifiLink"),
                   new SettingsMetadata("Get Wireless Adapter status and perform a link test if connected to an AP", null, true, !Advanced)),

                #endregion
            };
        }
    }
}
