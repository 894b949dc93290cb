using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.PowerManagement
{
    /// <summary>
    /// The same numbers as SystemPowerConfiguration.BatteryChargeMode, which callers cast to.
    /// </summary>
    public enum BatteryChargeModeEnum
    {
        Standard = 1,
        ExpressCharge,
        Primarily_AC,
        Auto,
        CustomChargingMode,
        AdvancedCharging = 7,
        AdvancedCharge = AdvancedCharging,
        DynamicChargingMode,
    }

    public enum BatteryChargeStatusEnum
    {
        Unknown = 0,
        Charging,
        Discharging,
    }

    public enum BatteryHealthEnum
    {
        Unknown = 0,
        Good,
        Fair,
        Poor,
        FailedValidation,
    }

    public enum BatteryFailureCodeEnum
    {
        NoError = 0,
        BadBmic,
        WarrantyDepleted,
    }

    /// <summary>
    /// A battery slot; SystemIndex is how the other calls name it.
    /// </summary>
    public sealed class BatteryInformation
    {
        public int BatteryNumber { get; set; }

        public int SystemIndex { get; set; }

        public bool IsActive { get; set; }

        public string Manufacturer { get; set; }

        public string SerialNumber { get; set; }

        public string PiecePartId { get; set; }
    }

    public sealed class BatteryHealth
    {
        public ErrorEnum Error { get; set; }

        public bool FlagNoBatteryInstalled { get; set; }

        public bool HealthInformationAvailable { get; set; }

        public BatteryHealthEnum HealthInformation { get; set; }

        public bool FailureInformationAvailable { get; set; }

        public BatteryFailureCodeEnum FailureInformation { get; set; }
    }

    public sealed class BatteryProperty
    {
        public ErrorEnum Error { get; set; }

        public string Location { get; set; }

        public BatteryChargeModeEnum CurrentChargeMode { get; set; }

        public bool SupportsStandardChargingMode { get; set; }

        public bool SupportsExpressChargingMode { get; set; }

        public bool SupportsPredominatelyAcChargingMode { get; set; }

        public bool SupportsAutoChargingMode { get; set; }

        public bool SupportsCustomChargingMode { get; set; }

        public bool SupportsAdvancedChargingMode { get; set; }

        public int CurrentStartChargingLimit { get; set; }

        public int CurrentStopChargingLimit { get; set; }

        public int AllowableStartChargingLimit { get; set; }

        public int AllowableStopChargingLimit { get; set; }

        public int Granularity { get; set; }

        public AdvancedChargeMode AdvancedChargeMode { get; set; }
    }

    public sealed class BatteryReport
    {
        public BatteryChargeStatusEnum ChargeStatus { get; set; }

        public int ChargeLevel { get; set; }

        public int ChargeRateInMilliwatts { get; set; }

        public int FullChargeCapacityInMilliwattHours { get; set; }

        public TimeSpan EstimatedUsageTimeRemaining { get; set; }
    }

    public enum MinutesEnum : byte
    {
        Zero = 0,
        Fifteen,
        Thirty,
        FortyFive,
    }

    /// <summary>
    /// A time of day or a duration as the BIOS keeps it: hours and quarters of an hour. Its text
    /// is "hh:mm".
    /// </summary>
    public sealed class TimeSetting
    {
        public int Hours { get; set; }

        public MinutesEnum Minutes { get; set; }

        public TimeSetting()
        {
        }

        public TimeSetting(int hours, MinutesEnum minutes)
        {
            Hours = hours;
            Minutes = minutes;
        }

        public override string ToString()
        {
            return Hours.ToString("00") + ":" + ((int)Minutes * 15).ToString("00");
        }
    }

    /// <summary>
    /// Advanced charge of one day: the work period starts at BeginningOfDay and lasts WorkPeriod.
    /// </summary>
    public sealed class AdvancedChargeModeDailySettings
    {
        public DayOfWeek DayOfWeek { get; }

        public TimeSetting BeginningOfDay { get; set; } = new TimeSetting();

        public TimeSetting WorkPeriod { get; set; } = new TimeSetting();

        public AdvancedChargeModeDailySettings(DayOfWeek dayOfWeek)
        {
            DayOfWeek = dayOfWeek;
        }
    }

    public sealed class AdvancedChargeMode
    {
        public int Version { get; set; }

        public Dictionary<DayOfWeek, AdvancedChargeModeDailySettings> DailySettings { get; set; } = new Dictionary<DayOfWeek, AdvancedChargeModeDailySettings>();
    }

    /// <summary>
    /// Peak shift of one day: from StartTime to EndTime the system runs on battery, and it does
    /// not charge before ChargeTime.
    /// </summary>
    public sealed class PeakShiftDailySettings
    {
        public DayOfWeek DayOfWeek { get; set; }

        public TimeSetting StartTime { get; set; } = new TimeSetting();

        public TimeSetting EndTime { get; set; } = new TimeSetting();

        public TimeSetting ChargeTime { get; set; } = new TimeSetting();
    }

    public sealed class PeakShift
    {
        public ErrorEnum Error { get; set; }

        public bool Enabled { get; set; }

        public int BatteryThreshold { get; set; }

        public int LowerThreshold { get; set; }

        public int UpperThreshold { get; set; }

        public Dictionary<DayOfWeek, PeakShiftDailySettings> DailySettings { get; set; } = new Dictionary<DayOfWeek, PeakShiftDailySettings>();
    }

    public sealed class ScreenTimeStatistic
    {
        public DateTime Date { get; set; }

        public TimeSpan ScreenOnTime { get; set; }
    }
}
