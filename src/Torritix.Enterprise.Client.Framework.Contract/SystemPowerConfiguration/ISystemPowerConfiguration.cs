using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;

namespace Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration
{
    /// <summary>
    /// Battery, charging, peak shift and fan settings as clients see them, and the BIOS alerts
    /// the user hid.
    /// </summary>
    public interface ISystemPowerConfiguration : IContract
    {
        PeakShift GetPeakShiftInformation();

        ErrorEnum SetPeakShiftInformation(PeakShift peakshift);

        BatteryInfo GetBatteryInfo();

        IList<BatteryInfo> GetAllBatteryInfo();

        ErrorEnum SetBatteryCustomChargeMode(CustomChargeModeSettings customSetting);

        FanFailureModesEnum GetFanFailureMode();

        AdvancedCharge GetAdvancedChargeInformation();

        ErrorEnum SetAdvancedChargeInformation(AdvancedCharge advancedCharge);

        bool RestoreBIOSAlerts(List<string> exceptionFriendlyNames);

        bool HideBIOSAlert(string friendlyName);

        List<string> GetAllDisabledBIOSAlerts();
    }

    public static class SystemPowerConfigurationEvent
    {
        public static readonly Guid USTTStateChanged = new Guid("7F4B2D18-6A3C-4E91-B5D7-0C8E1F2A3B01");
    }
}
