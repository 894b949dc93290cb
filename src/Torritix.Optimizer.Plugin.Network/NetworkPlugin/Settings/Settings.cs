/*
 * Declares the network plugin's settings exception and its configuration items.
 * PluginSettingException carries a FailCode next to its message; it can be set only through the
 * two-argument constructor, and the other constructors store Undefined. Settings exposes each
 * option as a static property that calls the inherited Get with a typed default and a
 * SettingsMetadata describing it: description, allowed options and installer visibility flags.
 * SettingsLocalization answers every localization lookup with null.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;
using System;

namespace NetworkPlugin.Settings
{
    #region PluginSettingException
    /// <summary>Exceptions thrown by Plugin, which include Setting's FailCode field.</summary>
    public class PluginSettingException : Torritix.Enterprise.Client.Framework.Agent.PluginInvocationException
    {
        /// <summary>
        /// Assigned only in the constructors and read only by GetFailCode, so the code is fixed
        /// once the exception is built.
        /// </summary>
        private Torritix.Enterprise.Client.Framework.Contract.FailCode _FailCode;
        /// <summary>Plugin generic exception type with specific FailCode.</summary>
        /// <param name="x">specific category of Exception</param>
        /// <param name="message">descriptive, human readable string</param>
        public PluginSettingException(Torritix.Enterprise.Client.Framework.Contract.FailCode x, string message) : base(message)
        {
            _FailCode = x;
        }
        /// <summary>
        /// Plugin exception with default FailCode
        /// </summary>
        public PluginSettingException() 
        {
            // No message is passed here, so the base type's parameterless constructor runs
            // implicitly.
            _FailCode = Torritix.Enterprise.Client.Framework.Contract.FailCode.Undefined;
        }
        /// <summary>
        /// Plugin generic exception type with specific message and default FailCode.
        /// </summary>
        /// <param name="message">descriptive, human readable string</param>
        public PluginSettingException(string message) : base(message)
        {
            _FailCode = Torritix.Enterprise.Client.Framework.Contract.FailCode.Undefined;
        }
        /// <summary>
        /// Plugin generic exception type with user defined message, inner exception, and default FailCode.
        /// </summary>
        /// <param name="message">descriptive, human readable string</param>
        /// <param name="innerException">internal exception thrown during plugin's handling of request</param>
        public PluginSettingException(string message, Exception innerException) : base(message, innerException)
        {
            _FailCode = Torritix.Enterprise.Client.Framework.Contract.FailCode.Undefined;
        }
        /// <summary>
        /// Retrieve specific validation FailCode object
        /// </summary>
        /// <returns>Framework FailCode of this exception</returns>
        public Torritix.Enterprise.Client.Framework.Contract.FailCode GetFailCode()
        {
            // Returns the code chosen at construction; for example new PluginSettingException("bad
            // value") gives Undefined, while the (FailCode, string) constructor gives the code it
            // was handed.
            return _FailCode;
        }
    } // end class PluginSettingException
    #endregion // PluginSettingException

    /// <summary>
    /// Configuration items for network settings.
    /// </summary>
    sealed internal class Settings : Config<Settings>
    {
        /// <summary>
        /// Nothing in this class assigns it, so it keeps the default false, and every
        /// defaultValueShouldBeVisibleInInstaller: !Advanced2 argument below evaluates to true.
        /// </summary>
        private static bool Advanced2;

        /// <summary>
        /// Every access calls Get again with a new SettingsMetadata, because these are property
        /// getters and not stored fields; the boolean options are the strings "True" and "False"
        /// rather than bool values.
        /// </summary>
        public static ConfigItem<bool> EnableToasting
        {
            get { return Get(true, new SettingsMetadata("Allow this plugin to send toasts when true", new string[] { "True", "False" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false)); }
        }
        public static ConfigItem<UInt32> NumAPCancels
        {
            // The cast makes the default a UInt32 to match ConfigItem<UInt32>, whereas
            // CacheOfGetAPSwitchGainInfoGain passes a bare 0 for its Int32 item. This setting and
            // TelemetryTimerIntervalHours are the only two with valueShouldBeVisibleInInstaller
            // set to true, and neither has an option list.
            get { return Get((UInt32)0, new SettingsMetadata("Number of times User has cancelled an AP suggestion", genericOptions: null, valueShouldBeVisibleInInstaller: true, defaultValueShouldBeVisibleInInstaller: true, suppressOverride: false)); }
        }

        /// <summary>
        /// The default is taken from a constant on Network and cast to UInt32, so changing that
        /// constant changes this default.
        /// </summary>
        public static ConfigItem<UInt32> TelemetryTimerIntervalHours => Get((UInt32)Network.DEFAULT_TelemetryTimerIntervalHours, new SettingsMetadata("Hourly interval of periodic Telemetry posts", genericOptions: null, valueShouldBeVisibleInInstaller: true, defaultValueShouldBeVisibleInInstaller: true, suppressOverride: false));
        public static ConfigItem<bool> TelemetrySendAPConnectionEvents => Get(true, new SettingsMetadata("Enable Sending of AP Connection Telemetry ComplexEvents", new string[] { "True", "False" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        public static ConfigItem<bool> TelemetrySendAutoSwitchEvents => Get(true, new SettingsMetadata("Enable Sending of AP AutoSwitch Telemetry ComplexEvents", new string[] { "True", "False" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        public static ConfigItem<bool> TelemetrySendPerformanceDataEvents => Get(true, new SettingsMetadata("Enable Sending of AP Network Performance Telemetry ComplexEvents", new string[] { "True", "False" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        /// <summary>
        /// The twelve size options range from "0" to "1000" MB. The log and the connections CSV
        /// default to 1 and the stream, system and performance CSVs to 0, and both defaults appear
        /// in the list, so keep any new default inside it.
        /// </summary>
        public static ConfigItem<UInt32> TelemetryLogFileSizeMB => Get((UInt32)1, new SettingsMetadata("Filesize Limit in MB for Network.log", new string[] { "0", "1", "2", "5", "10", "20", "40", "80", "100", "200", "500", "1000" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        public static ConfigItem<UInt32> TelemetryStreamCSVFileSizeMB => Get((UInt32)0, new SettingsMetadata("Filesize Limit in MB for NetworkStreams.csv", new string[] { "0", "1", "2", "5", "10", "20", "40", "80", "100", "200", "500", "1000" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        public static ConfigItem<UInt32> TelemetrySystemCSVFileSizeMB => Get((UInt32)0, new SettingsMetadata("Filesize Limit in MB for NetworkSystem.csv", new string[] { "0", "1", "2", "5", "10", "20", "40", "80", "100", "200", "500", "1000" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        public static ConfigItem<UInt32> TelemetryConnectionsCSVFileSizeMB => Get((UInt32)1, new SettingsMetadata("Filesize Limit in MB for NetworkConnections.csv", new string[] { "0", "1", "2", "5", "10", "20", "40", "80", "100", "200", "500", "1000" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        public static ConfigItem<UInt32> TelemetryPerformanceCSVFileSizeMB => Get((UInt32)0, new SettingsMetadata("Filesize Limit in MB for NetworkPerformance.csv", new string[] { "0", "1", "2", "5", "10", "20", "40", "80", "100", "200", "500", "1000" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));

        /// <summary>
        /// The default is the text "0" rather than a number, since the item is typed as string, and
        /// with genericOptions null no list of allowed values is given.
        /// </summary>
        public static ConfigItem<string> CacheOfLastDBID => Get("0", new SettingsMetadata("internal setting cache", genericOptions: null, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        /// <summary>
        /// The six options are every ordering of the three categories (3 × 2 × 1 = 6), each stored
        /// as JSON array text. The default is the first of them.
        /// </summary>
        public static ConfigItem<string> CacheOfTrafficPriority => Get("[\"Conference\",\"Streaming\",\"Cloud\"]", new SettingsMetadata("internal setting cache", new string[] { "[\"Conference\",\"Streaming\",\"Cloud\"]" ,
                "[\"Conference\",\"Cloud\",\"Streaming\"]" ,
                "[\"Streaming\",\"Conference\",\"Cloud\"]" ,
                "[\"Streaming\",\"Cloud\",\"Conference\"]" ,
                "[\"Cloud\",\"Streaming\",\"Conference\"]" ,
                "[\"Cloud\",\"Conference\",\"Streaming\"]" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        public static ConfigItem<bool> CacheOfNetworkState => Get(true, new SettingsMetadata("internal setting cache", new string[] { "True", "False" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        public static ConfigItem<bool> CacheOfOptimizeTraffic => Get(false, new SettingsMetadata("internal setting cache", new string[] { "True", "False" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        public static ConfigItem<bool> CacheOfConferenceBandwidthPerformance => Get(true, new SettingsMetadata("internal setting cache", new string[] { "True", "False" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        public static ConfigItem<bool> CacheOfNetworkAutoSwitch => Get(true, new SettingsMetadata("internal setting cache", new string[] { "True", "False" }, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));


        /// <summary>
        /// This item, the From item and the Gain item share the CacheOfGetAPSwitchGainInfo prefix;
        /// none of them gives an option list.
        /// </summary>
        public static ConfigItem<string> CacheOfGetAPSwitchGainInfoTo => Get("", new SettingsMetadata("internal setting cache", genericOptions: null, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        public static ConfigItem<string> CacheOfGetAPSwitchGainInfoFrom => Get("", new SettingsMetadata("internal setting cache", genericOptions: null, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
        public static ConfigItem<Int32> CacheOfGetAPSwitchGainInfoGain => Get(0, new SettingsMetadata("Filesize Limit in MB for NetworkPerformance.csv", genericOptions: null, valueShouldBeVisibleInInstaller: false, defaultValueShouldBeVisibleInInstaller: !Advanced2, suppressOverride: false));
    }

    /// <summary>
    /// Implements ISettingsLocalization without any localized text of its own.
    /// </summary>
    sealed internal class SettingsLocalization : ISettingsLocalization
    {
        /// <summary>
        /// The name argument is ignored, so callers get null for every setting.
        /// </summary>
        public LocalizedSettingsItem Get(Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName name)
        {
            return null; // return default language
        }
    }

}
