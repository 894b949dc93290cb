namespace Torritix.Enterprise.Client.Framework.Contract.PowerManagement
{
    /// <summary>
    /// Thermal (USTT) modes; one bit each, so ThermalTables.SupportedThermalModes holds a set.
    /// </summary>
    public enum ThermalModeEnum : byte
    {
        Unknown = 0,
        OptimizedPerformance = 0x01,
        BatteryOptimized = 0x02,
        LongRunning = 0x04,
    }

    public enum FanFailureModesEnum
    {
        Normal = 0,
        FanOn,
        FanFailed,
    }

    public sealed class ThermalTables
    {
        public ThermalModeEnum CurrentThermalMode { get; set; }

        public ThermalModeEnum SupportedThermalModes { get; set; }

        public FanFailureModesEnum FanFailureMode { get; set; }
    }

    public enum KeyboardIlluminationMode
    {
        Manual = 0,
        Auto,
    }

    public sealed class KeyboardIlluminationFeatureInformation
    {
        public bool Supported { get; set; }
    }

    public sealed class KeyboardIlluminationCurrentState
    {
        public KeyboardIlluminationMode Mode { get; set; }
    }
}
