using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.PowerManagement
{
    /// <summary>
    /// Batteries, charging modes, thermal (USTT) modes, peak shift and keyboard illumination as
    /// the BIOS reports and sets them. systemIndex picks a battery.
    /// </summary>
    public interface IPowerManagement : IContract
    {
        IList<BatteryInformation> GetAllBatteryInformation();

        BatteryHealth GetBatteryHealthInformation(int systemIndex);

        BatteryProperty GetBatteryProperty(int systemIndex);

        BatteryReport GetBatteryReport(int systemIndex);

        bool IsSystemPluggedIn();

        ErrorEnum EnableAdvancedCharge(bool enabled);

        ErrorEnum SetBatteryAdvancedChargeMode(AdvancedChargeMode advancedChargeMode);

        ErrorEnum SetBatteryChargingMode(BatteryChargeModeEnum mode, int systemIndex);

        ErrorEnum SetBatteryCustomChargingMode(int systemIndex, int startChargingLimit, int stopChargingLimit);

        ThermalTables GetUsttInformation();

        ErrorEnum SetUsttInformation(ThermalModeEnum newValue, ThermalModeEnum aacValue = ThermalModeEnum.Unknown);

        PeakShift GetPeakShiftInformation();

        ErrorEnum SetPeakShiftInformation(PeakShift newValue);

        IList<ScreenTimeStatistic> GetScreenTimeStatistics(int durationInDays);

        KeyboardIlluminationFeatureInformation GetKeyboardIlluminationFeatureInformation();

        KeyboardIlluminationCurrentState GetKeyboardIlluminationCurrentState();
    }

    public enum ErrorEnum
    {
        Success = 0,
        TorritixBiosError,
        GPOPolicyNotSupported,
        DPMChargeModeNotSupported,
    }
}
