using System;
using System.Collections.Generic;
using System.Linq;
using PowerDevice;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Obviria.Logger;

namespace Torritix.Optimizer.Plugin.PowerManagement
{
    /// <summary>
    /// Batteries, charging modes, thermal mode, peak shift and keyboard light as the BIOS keeps
    /// them. A battery is named by its system index, its place in the BIOS's slot list. A value
    /// the BIOS does not offer is refused with TorritixBiosError and leaves the BIOS as it was.
    /// </summary>
    [PluginInfo("6B0E3F52-8C1D-4A77-9E24-5D93A1C7F408", "PowerManagement", Version = "1.0", Description = "Battery, charging and thermal settings of the BIOS.")]
    public sealed class PowerManagement : Plugin<PowerManagement>, IPowerManagement
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PowerManagement));

        private static readonly Dictionary<BatteryChargeModeEnum, ChargeMode> _ChargeModes = new Dictionary<BatteryChargeModeEnum, ChargeMode>
        {
            { BatteryChargeModeEnum.Standard, ChargeMode.Standard },
            { BatteryChargeModeEnum.ExpressCharge, ChargeMode.Express },
            { BatteryChargeModeEnum.Primarily_AC, ChargeMode.PrimarilyAc },
            { BatteryChargeModeEnum.Auto, ChargeMode.Adaptive },
            { BatteryChargeModeEnum.CustomChargingMode, ChargeMode.Custom },
        };

        public PowerManagement(IAgent agent)
            : base(agent)
        {
        }

        public IList<BatteryInformation> GetAllBatteryInformation()
        {
            lock (PowerBios.Sync)
            {
                return PowerBios.Batteries.Select((battery, index) => new BatteryInformation
                {
                    BatteryNumber = battery.Slot,
                    SystemIndex = index,
                    IsActive = battery.Present,
                    Manufacturer = battery.Manufacturer,
                    SerialNumber = battery.SerialNumber,
                    PiecePartId = battery.PiecePartId,
                }).ToList();
            }
        }

        /// <summary>
        /// Health by capacity: 80 % or more is Good, 50 % or more Fair, less Poor. A battery that
        /// does not validate reports BadBmic, one past its warranty WarrantyDepleted.
        /// </summary>
        public BatteryHealth GetBatteryHealthInformation(int systemIndex)
        {
            lock (PowerBios.Sync)
            {
                var battery = Find(systemIndex);
                if (battery == null)
                {
                    return new BatteryHealth { Error = ErrorEnum.TorritixBiosError, FlagNoBatteryInstalled = true };
                }

                return new BatteryHealth
                {
                    FlagNoBatteryInstalled = false,
                    HealthInformationAvailable = battery.HealthPercent >= 0,
                    HealthInformation = battery.HealthPercent < 0 ? BatteryHealthEnum.Unknown
                        : battery.HealthPercent >= 80 ? BatteryHealthEnum.Good
                        : battery.HealthPercent >= 50 ? BatteryHealthEnum.Fair
                        : BatteryHealthEnum.Poor,
                    FailureInformationAvailable = true,
                    FailureInformation = !battery.Genuine ? BatteryFailureCodeEnum.BadBmic
                        : battery.WarrantyDepleted ? BatteryFailureCodeEnum.WarrantyDepleted
                        : BatteryFailureCodeEnum.NoError,
                };
            }
        }

        /// <summary>
        /// The charging configuration the battery is under; while advanced charge is on, that is
        /// its current mode.
        /// </summary>
        public BatteryProperty GetBatteryProperty(int systemIndex)
        {
            lock (PowerBios.Sync)
            {
                var battery = Find(systemIndex);
                if (battery == null)
                {
                    return new BatteryProperty { Error = ErrorEnum.TorritixBiosError };
                }

                var advancedChargeMode = new AdvancedChargeMode();
                foreach (var day in PowerBios.AdvancedChargeSchedule)
                {
                    advancedChargeMode.DailySettings.Add(day.Key, new AdvancedChargeModeDailySettings(day.Key) { BeginningOfDay = ToTimeSetting(day.Value.Begin), WorkPeriod = ToTimeSetting(day.Value.WorkPeriod) });
                }

                return new BatteryProperty
                {
                    Location = battery.Location,
                    CurrentChargeMode = PowerBios.AdvancedChargeEnabled ? BatteryChargeModeEnum.AdvancedCharging : _ChargeModes.Single(mode => mode.Value == PowerBios.ChargeMode).Key,
                    SupportsStandardChargingMode = PowerBios.SupportedChargeModes.Contains(ChargeMode.Standard),
                    SupportsExpressChargingMode = PowerBios.SupportedChargeModes.Contains(ChargeMode.Express),
                    SupportsPredominatelyAcChargingMode = PowerBios.SupportedChargeModes.Contains(ChargeMode.PrimarilyAc),
                    SupportsAutoChargingMode = PowerBios.SupportedChargeModes.Contains(ChargeMode.Adaptive),
                    SupportsCustomChargingMode = PowerBios.SupportedChargeModes.Contains(ChargeMode.Custom),
                    SupportsAdvancedChargingMode = PowerBios.AdvancedChargeSupported,
                    CurrentStartChargingLimit = PowerBios.CustomStart,
                    CurrentStopChargingLimit = PowerBios.CustomStop,
                    AllowableStartChargingLimit = PowerBios.CustomStartMinimum,
                    AllowableStopChargingLimit = PowerBios.CustomStopMaximum,
                    Granularity = PowerBios.CustomStep,
                    AdvancedChargeMode = advancedChargeMode,
                };
            }
        }

        /// <summary>
        /// The battery's charge now; the time left is reported while it discharges.
        /// </summary>
        public BatteryReport GetBatteryReport(int systemIndex)
        {
            lock (PowerBios.Sync)
            {
                var battery = Find(systemIndex);
                if (battery == null)
                {
                    return new BatteryReport { ChargeStatus = BatteryChargeStatusEnum.Unknown, ChargeRateInMilliwatts = -1, FullChargeCapacityInMilliwattHours = -1 };
                }

                var rate = Math.Abs(battery.RateMilliwatts);
                return new BatteryReport
                {
                    ChargeStatus = battery.RateMilliwatts > 0 ? BatteryChargeStatusEnum.Charging : battery.RateMilliwatts < 0 ? BatteryChargeStatusEnum.Discharging : BatteryChargeStatusEnum.Unknown,
                    ChargeLevel = battery.ChargePercent,
                    ChargeRateInMilliwatts = rate,
                    FullChargeCapacityInMilliwattHours = battery.FullChargeCapacityMilliwattHours,
                    EstimatedUsageTimeRemaining = battery.RateMilliwatts < 0
                        ? TimeSpan.FromHours(battery.FullChargeCapacityMilliwattHours * battery.ChargePercent / 100.0 / rate)
                        : TimeSpan.Zero,
                };
            }
        }

        public bool IsSystemPluggedIn() => PowerBios.OnAc;

        public ErrorEnum EnableAdvancedCharge(bool enabled)
        {
            lock (PowerBios.Sync)
            {
                if (!PowerBios.AdvancedChargeSupported)
                {
                    return Refuse(nameof(EnableAdvancedCharge), enabled);
                }

                PowerBios.AdvancedChargeEnabled = enabled;
                return ErrorEnum.Success;
            }
        }

        /// <summary>
        /// Sets the days the schedule holds; the other days keep theirs.
        /// </summary>
        public ErrorEnum SetBatteryAdvancedChargeMode(AdvancedChargeMode advancedChargeMode)
        {
            lock (PowerBios.Sync)
            {
                if (!PowerBios.AdvancedChargeSupported || advancedChargeMode.DailySettings.Values.Any(day => !IsTimeOfDay(day.BeginningOfDay) || !IsTimeOfDay(day.WorkPeriod)))
                {
                    return Refuse(nameof(SetBatteryAdvancedChargeMode), advancedChargeMode.Version);
                }

                foreach (var day in advancedChargeMode.DailySettings)
                {
                    PowerBios.AdvancedChargeSchedule[day.Key] = new AdvancedChargeDay { Begin = ToTimeSpan(day.Value.BeginningOfDay), WorkPeriod = ToTimeSpan(day.Value.WorkPeriod) };
                }

                return ErrorEnum.Success;
            }
        }

        /// <summary>
        /// Sets one of the primary charging modes the BIOS offers; advanced and dynamic charging
        /// are not set this way.
        /// </summary>
        public ErrorEnum SetBatteryChargingMode(BatteryChargeModeEnum mode, int systemIndex)
        {
            lock (PowerBios.Sync)
            {
                if (Find(systemIndex) == null || !_ChargeModes.TryGetValue(mode, out ChargeMode chargeMode) || !PowerBios.SupportedChargeModes.Contains(chargeMode))
                {
                    return Refuse(nameof(SetBatteryChargingMode), mode);
                }

                PowerBios.ChargeMode = chargeMode;
                return ErrorEnum.Success;
            }
        }

        /// <summary>
        /// Switches to custom charging between the limits, which must lie in the allowed range, on
        /// its steps, the minimum span apart.
        /// </summary>
        public ErrorEnum SetBatteryCustomChargingMode(int systemIndex, int startChargingLimit, int stopChargingLimit)
        {
            lock (PowerBios.Sync)
            {
                if (Find(systemIndex) == null || !PowerBios.SupportedChargeModes.Contains(ChargeMode.Custom)
                    || startChargingLimit < PowerBios.CustomStartMinimum || stopChargingLimit > PowerBios.CustomStopMaximum
                    || stopChargingLimit - startChargingLimit < PowerBios.CustomMinimumSpan
                    || startChargingLimit % PowerBios.CustomStep != 0 || stopChargingLimit % PowerBios.CustomStep != 0)
                {
                    return Refuse(nameof(SetBatteryCustomChargingMode), startChargingLimit + "-" + stopChargingLimit);
                }

                PowerBios.CustomStart = startChargingLimit;
                PowerBios.CustomStop = stopChargingLimit;
                PowerBios.ChargeMode = ChargeMode.Custom;
                return ErrorEnum.Success;
            }
        }

        /// <summary>
        /// A failed fan reports FanFailed; otherwise the fans are on (FanOn).
        /// </summary>
        public ThermalTables GetUsttInformation()
        {
            lock (PowerBios.Sync)
            {
                return new ThermalTables
                {
                    CurrentThermalMode = (ThermalModeEnum)PowerBios.ThermalMode,
                    SupportedThermalModes = (ThermalModeEnum)PowerBios.SupportedThermalModes,
                    FanFailureMode = PowerBios.FanFailed ? FanFailureModesEnum.FanFailed : FanFailureModesEnum.FanOn,
                };
            }
        }

        /// <summary>
        /// Sets one thermal mode the table offers. The BIOS here keeps one thermal table, so
        /// aacValue, a mode for a second one, is not kept.
        /// </summary>
        public ErrorEnum SetUsttInformation(ThermalModeEnum newValue, ThermalModeEnum aacValue = ThermalModeEnum.Unknown)
        {
            lock (PowerBios.Sync)
            {
                byte mode = (byte)newValue;
                if (mode == 0 || (mode & (mode - 1)) != 0 || (mode & PowerBios.SupportedThermalModes) == 0)
                {
                    return Refuse(nameof(SetUsttInformation), newValue);
                }

                PowerBios.ThermalMode = mode;
                return ErrorEnum.Success;
            }
        }

        public PeakShift GetPeakShiftInformation()
        {
            lock (PowerBios.Sync)
            {
                var peakShift = new PeakShift
                {
                    Error = PowerBios.PeakShiftSupported ? ErrorEnum.Success : ErrorEnum.TorritixBiosError,
                    Enabled = PowerBios.PeakShiftEnabled,
                    BatteryThreshold = PowerBios.PeakShiftThreshold,
                    LowerThreshold = PowerBios.PeakShiftThresholdMinimum,
                    UpperThreshold = PowerBios.PeakShiftThresholdMaximum,
                };
                foreach (var day in PowerBios.PeakShiftSchedule)
                {
                    peakShift.DailySettings.Add(day.Key, new PeakShiftDailySettings { DayOfWeek = day.Key, StartTime = ToTimeSetting(day.Value.Start), EndTime = ToTimeSetting(day.Value.End), ChargeTime = ToTimeSetting(day.Value.Charge) });
                }

                return peakShift;
            }
        }

        /// <summary>
        /// Sets the state, the threshold (within the lower and upper bounds) and the days the
        /// settings hold; the other days keep theirs.
        /// </summary>
        public ErrorEnum SetPeakShiftInformation(PeakShift newValue)
        {
            lock (PowerBios.Sync)
            {
                if (!PowerBios.PeakShiftSupported
                    || newValue.BatteryThreshold < PowerBios.PeakShiftThresholdMinimum || newValue.BatteryThreshold > PowerBios.PeakShiftThresholdMaximum
                    || newValue.DailySettings.Values.Any(day => !IsTimeOfDay(day.StartTime) || !IsTimeOfDay(day.EndTime) || !IsTimeOfDay(day.ChargeTime)))
                {
                    return Refuse(nameof(SetPeakShiftInformation), newValue.BatteryThreshold);
                }

                PowerBios.PeakShiftEnabled = newValue.Enabled;
                PowerBios.PeakShiftThreshold = newValue.BatteryThreshold;
                foreach (var day in newValue.DailySettings)
                {
                    PowerBios.PeakShiftSchedule[day.Key] = new PeakShiftDay { Start = ToTimeSpan(day.Value.StartTime), End = ToTimeSpan(day.Value.EndTime), Charge = ToTimeSpan(day.Value.ChargeTime) };
                }

                return ErrorEnum.Success;
            }
        }

        /// <summary>
        /// The BIOS keeps no screen time.
        /// </summary>
        public IList<ScreenTimeStatistic> GetScreenTimeStatistics(int durationInDays)
        {
            throw new NotSupportedException("The BIOS keeps no screen time statistics.");
        }

        public KeyboardIlluminationFeatureInformation GetKeyboardIlluminationFeatureInformation() =>
            new KeyboardIlluminationFeatureInformation { Supported = PowerBios.KeyboardIlluminationSupported };

        public KeyboardIlluminationCurrentState GetKeyboardIlluminationCurrentState() =>
            new KeyboardIlluminationCurrentState { Mode = PowerBios.KeyboardIlluminationAuto ? KeyboardIlluminationMode.Auto : KeyboardIlluminationMode.Manual };

        /// <summary>
        /// The battery in the slot at that index; null for an empty slot or an index out of range.
        /// </summary>
        private static Battery Find(int systemIndex) =>
            systemIndex >= 0 && systemIndex < PowerBios.Batteries.Count && PowerBios.Batteries[systemIndex].Present ? PowerBios.Batteries[systemIndex] : null;

        private static ErrorEnum Refuse(string call, object value)
        {
            _Logger.Warn($"{call}({value}): refused by the BIOS");
            return ErrorEnum.TorritixBiosError;
        }

        private static bool IsTimeOfDay(TimeSetting time) => time.Hours >= 0 && time.Hours < 24 && Enum.IsDefined(typeof(MinutesEnum), time.Minutes);

        private static TimeSetting ToTimeSetting(TimeSpan time) => new TimeSetting(time.Hours, (MinutesEnum)(time.Minutes / 15));

        private static TimeSpan ToTimeSpan(TimeSetting time) => new TimeSpan(time.Hours, (int)time.Minutes * 15, 0);
    }
}
