// Stands in for the BIOS's battery and thermal interface (a device, not here): what each battery slot
// reports, whether the system runs on AC, and the BIOS's charging, advanced charge, peak shift,
// thermal and keyboard light settings. It starts as a laptop with one battery and every feature, on
// AC, with nothing scheduled; the host or a test plays the hardware's side through the same members.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PowerDevice
{
    public enum ChargeMode
    {
        Standard,
        Express,
        PrimarilyAc,
        Adaptive,
        Custom
    }

    /// <summary>
    /// What the battery in a slot reports.
    /// </summary>
    public sealed class Battery
    {
        public int Slot { get; set; }

        public bool Present { get; set; } = true;

        public string Location { get; set; } = "Internal";

        public string Manufacturer { get; set; } = "SMP";

        public string SerialNumber { get; set; } = "1042";

        public string PiecePartId { get; set; } = "0WJ2VM";

        /// <summary>
        /// False for a battery whose controller does not validate as the maker's.
        /// </summary>
        public bool Genuine { get; set; } = true;

        public bool WarrantyDepleted { get; set; }

        /// <summary>
        /// Full charge capacity against design capacity, in percent; -1 when not known.
        /// </summary>
        public int HealthPercent { get; set; } = 92;

        public int ChargePercent { get; set; } = 80;

        /// <summary>
        /// Positive while charging, negative while discharging, 0 when idle.
        /// </summary>
        public int RateMilliwatts { get; set; } = 15000;

        public int FullChargeCapacityMilliwattHours { get; set; } = 54000;
    }

    /// <summary>
    /// A day of peak shift: on battery from Start to End, no charging before Charge. All equal is off.
    /// </summary>
    public sealed class PeakShiftDay
    {
        public TimeSpan Start { get; set; }

        public TimeSpan End { get; set; }

        public TimeSpan Charge { get; set; }
    }

    /// <summary>
    /// A day of advanced charge: the work period begins at Begin and lasts WorkPeriod.
    /// </summary>
    public sealed class AdvancedChargeDay
    {
        public TimeSpan Begin { get; set; }

        public TimeSpan WorkPeriod { get; set; }
    }

    public static class PowerBios
    {
        /// <summary>
        /// Held by a caller that reads or writes several values as one.
        /// </summary>
        public static readonly object Sync = new object();

        public static List<Battery> Batteries { get; } = new List<Battery> { new Battery { Slot = 1 } };

        public static bool OnAc { get; set; } = true;

        public static List<ChargeMode> SupportedChargeModes { get; } = Enum.GetValues(typeof(ChargeMode)).Cast<ChargeMode>().ToList();

        public static ChargeMode ChargeMode { get; set; } = ChargeMode.Adaptive;

        /// <summary>
        /// The custom range's bounds: charging starts at CustomStart (CustomStartMinimum or more)
        /// and stops at CustomStop (CustomStopMaximum or less), in steps of CustomStep, at least
        /// CustomMinimumSpan apart.
        /// </summary>
        public const int CustomStartMinimum = 50, CustomStopMaximum = 100, CustomStep = 1, CustomMinimumSpan = 5;

        public static int CustomStart { get; set; } = 50;

        public static int CustomStop { get; set; } = 90;

        public static bool AdvancedChargeSupported { get; set; } = true;

        /// <summary>
        /// While on, advanced charge decides the charging instead of ChargeMode.
        /// </summary>
        public static bool AdvancedChargeEnabled { get; set; }

        public static Dictionary<DayOfWeek, AdvancedChargeDay> AdvancedChargeSchedule { get; } = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().ToDictionary(day => day, day => new AdvancedChargeDay());

        public static bool PeakShiftSupported { get; set; } = true;

        public static bool PeakShiftEnabled { get; set; }

        public const int PeakShiftThresholdMinimum = 15, PeakShiftThresholdMaximum = 100;

        public static int PeakShiftThreshold { get; set; } = 15;

        public static Dictionary<DayOfWeek, PeakShiftDay> PeakShiftSchedule { get; } = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().ToDictionary(day => day, day => new PeakShiftDay());

        /// <summary>
        /// The thermal table's mode and the modes it offers, one bit each.
        /// </summary>
        public static byte ThermalMode { get; set; } = 0x01;

        public static byte SupportedThermalModes { get; set; } = 0x07;

        /// <summary>
        /// A failed fan: the BIOS then runs its fan failure mode and keeps the thermal mode.
        /// </summary>
        public static bool FanFailed { get; set; }

        public static bool KeyboardIlluminationSupported { get; set; } = true;

        public static bool KeyboardIlluminationAuto { get; set; }
    }
}
