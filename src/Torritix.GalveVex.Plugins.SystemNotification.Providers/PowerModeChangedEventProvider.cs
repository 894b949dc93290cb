/*
 * Forwards Microsoft.Win32.SystemEvents power mode changes as PowerModeChangedEvent, attaching the
 * handler in Activate and detaching it in Deactivate.
 */
using Microsoft.Win32;

using BasePowerModeEvent = Torritix.GalveVex.Plugins.SystemNotification.Events.PowerModeChangedEvent;

namespace Torritix.GalveVex.Plugins.SystemNotification.Providers
{
    [DefaultProvider]
    internal class PowerModeChangedEventProvider : BaseEventNotificationProvider<BasePowerModeEvent>
    {
        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only modes numerically from Resume to Suspend inclusive are delivered; any value
            // outside that range is logged and dropped.
            if (((int)e.Mode < (int)PowerModes.Resume)
                || ((int)e.Mode > (int)PowerModes.Suspend))
            {
                Shared.Log.Error($"invalid mode: {e.Mode}");
                return;
            }

            var powerModeEvent = new BasePowerModeEvent(e.Mode);
            DeliverEvent(powerModeEvent);
        }

        public override void Activate()
        {
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
        }

        public override void Deactivate()
        {
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        }
    }
}
