using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;

namespace Torritix.Optimizer.Plugin.SystemPowerConfiguration
{
    public sealed partial class SystemPowerConfiguration
    {
        /// <summary>
        /// The kind of battery the client shows: a battery that is not the maker's is "ThirdParty";
        /// one that still offers express charging is "ExpressCharge"; any other is "Standard".
        /// </summary>
        /// <param name="battery">The battery after its charge modes and failures are settled.</param>
        private static string DetermineBatteryType(BatteryInfo battery)
        {
            if (!battery.IsTorritix)
            {
                return "ThirdParty";
            }

            return battery.AvailableChargeModes.Contains(BatteryChargeMode.Expr) ? "ExpressCharge" : "Standard";
        }
    }
}
