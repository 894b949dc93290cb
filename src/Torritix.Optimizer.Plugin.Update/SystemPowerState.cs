/*
 * Reports whether the machine runs on AC power and its battery charge, which WinForms gives as a
 * fraction from 0 to 1.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using LorveVan.ManagementEvent;


namespace Torritix.Optimizer.Plugin.Update
{
    [ExcludeFromCodeCoverage]
    public class SystemPowerState : ISystemPowerState
    {
        public bool IsSystemOnAC()
        {
            return SystemPowerWatcher.IsSystemPluggedIn();
        }

        public float GetPowerStatus()
        {
            return SystemInformation.PowerStatus.BatteryLifePercent;
        }
    }
}
