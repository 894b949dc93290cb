/*
 * Lists three result values for a knob setting: Success, Failed and Reboot.
 */
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Optimizer.Plugin.AppPerformance.KnobSettings
{
    public enum KnobStatus
    {
        Success,
        Failed,
        Reboot
    }
}
