using System;

namespace Torritix.Enterprise.Client.Framework.Contract.PowerManager
{
    public interface IPowerManager : IContract
    {
        Guid GetPowerPlanGuidByName(string powerPlanName);
    }

    /// <summary>
    /// Windows' effective power mode, with the native EFFECTIVE_POWER_MODE numbers (powrprof
    /// passes it to the callback as is): BatterySaver 0, BetterBattery 1, Balanced 2,
    /// HighPerformance 3, MaxPerformance 4, GameMode 5, MixedReality 6.
    /// </summary>
    public enum EffectivePowerMode
    {
        LowPowerBattery = 0,
        BatteryOptimized = 1,
        Efficiency0 = BatteryOptimized,
        Efficiency10 = 2,
        PerformanceFavorPerformance = 3,
        Performance = 4,
    }

    /// <summary>
    /// The battery charging modes the IPowerManager.Settings.ChargeMode setting takes.
    /// </summary>
    public enum ChargingModes
    {
    }
}
