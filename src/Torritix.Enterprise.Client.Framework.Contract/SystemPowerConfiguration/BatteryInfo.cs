using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;

namespace Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration
{
    public enum BatteryChargeMode
    {
        NotProvided = 0,
        Std,
        Expr,
        Ac,
        Adaptive,
        Custom,
        WarrantyLocked,
        AdvancedCharge,
    }

    public enum BatteryChargeModeModifyFlag
    {
        ChargeModeNotModifyable = 0,
        Modifyable,
        AdvancedChargeEnabled,
        DynamicChargingMode,
    }

    public enum BatteryHealthState
    {
        Unknown = 0,
        Good,
        Fair,
        Poor,
        FailedValidation,
        AtRisk,
    }

    /// <summary>
    /// A battery as the client shows it.
    /// </summary>
    public sealed class BatteryInfo
    {
        public string Location { get; set; }

        public string Manufacturer { get; set; }

        public bool IsTorritix { get; set; }

        public string SerialNumber { get; set; }

        public string PiecePartId { get; set; }

        public BatteryHealthState Health { get; set; }

        public BatteryChargeMode CurrentChargeMode { get; set; }

        public List<BatteryChargeMode> AvailableChargeModes { get; set; } = new List<BatteryChargeMode>();

        public BatteryChargeModeModifyFlag ChargeModeModifyState { get; set; }

        public CustomChargeModeSettings CustomChargeModeSettings { get; set; }

        public BatteryChargeStatusEnum ChargingStatus { get; set; }

        public bool IsPluggedIn { get; set; }

        public int ChargeRate { get; set; }

        public TimeSpan EstimatedRemainTime { get; set; }

        public int ChargeLevel { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// The custom charge range: charging starts below Start and stops at Stop, both within
    /// Minimum..Maximum in steps of Granularity.
    /// </summary>
    public sealed class CustomChargeModeSettings
    {
        public int Start { get; set; }

        public int Stop { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        public int Granularity { get; set; }

        public CustomChargeModeSettings(int start, int stop, int minimum, int maximum, int granularity)
        {
            Start = start;
            Stop = stop;
            Minimum = minimum;
            Maximum = maximum;
            Granularity = granularity;
        }
    }

    /// <summary>
    /// Advanced charge of one day, as times of day.
    /// </summary>
    public sealed class AdvancedChargeDailySettings : IEquatable<AdvancedChargeDailySettings>
    {
        public DayOfWeek DayOfWeek { get; }

        public TimeSpan StartTime { get; set; }

        public TimeSpan EndTime { get; set; }

        public AdvancedChargeDailySettings(DayOfWeek dayOfWeek)
        {
            DayOfWeek = dayOfWeek;
        }

        public bool Equals(AdvancedChargeDailySettings other)
        {
            return other != null && DayOfWeek == other.DayOfWeek && StartTime == other.StartTime && EndTime == other.EndTime;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AdvancedChargeDailySettings);
        }

        public override int GetHashCode()
        {
            return (int)DayOfWeek ^ StartTime.GetHashCode() ^ EndTime.GetHashCode();
        }

        public static bool operator ==(AdvancedChargeDailySettings left, AdvancedChargeDailySettings right)
        {
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(AdvancedChargeDailySettings left, AdvancedChargeDailySettings right)
        {
            return !(left == right);
        }
    }

    public sealed class AdvancedCharge
    {
        public int Version { get; set; }

        public Dictionary<DayOfWeek, AdvancedChargeDailySettings> DailySettings { get; set; } = new Dictionary<DayOfWeek, AdvancedChargeDailySettings>();
    }
}
