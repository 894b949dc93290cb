/*
 * Lets each user subscribe to one power-setting GUID and forwards matching power-setting
 * broadcasts only to those users. Registration records the user's GUID and registers it with the
 * shared Win32EventCore. OnMessageReceived, attached in Activate, builds one event per broadcast
 * and delivers it to every user whose GUID matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PInvoke;

using BasePSEvent = Torritix.GalveVex.Plugins.SystemNotification.Events.PowerSettingEvent;

namespace Torritix.GalveVex.Plugins.SystemNotification.Providers
{
    [DefaultProvider]
    internal class PowerSettingEventProvider : BaseEventNotificationProvider<BasePSEvent>
    {
        // Key:Receiver ID, Value:PowerSettingGuid
        private Dictionary<Guid, Guid> _userMap = new();

        private static Win32EventCore _win32EventCore => Win32EventCore.Instance;

        #region private method

        private void OnMessageReceived(object sender, Win32MessageArgument msg)
        {
            // Only WM_POWERBROADCAST with the POWER_SETTING_CHANGE type is handled; WParam is cast
            // unchecked to uint for the comparison.
            if (msg.Message != User32.Constants.WM_POWERBROADCAST
                || unchecked((uint)msg.WParam) != User32.Constants.POWER_SETTING_CHANGE)
            {
                return;
            }

            Win32EventCore.ExtractPowerSettingData(
                psPtr: (nint)(ulong)msg.LParam,
                out User32.POWERBROADCAST_SETTING ps,
                out byte[] data);

            // One event is built per broadcast and the same instance goes to every matching user.
            var privateMessage = new BasePSEvent(msg, data, ps.PowerSetting);

            List<(Guid, Guid)> subscribers;
            lock (_userMap)
            {
                // Copied under the lock so DeliverEvent runs without holding it while
                // registrations may change the map.
                subscribers = _userMap.Select(x => (x.Key, x.Value)).ToList();
            }

            foreach ((Guid id, Guid psGuid) in subscribers)
            {
                // Example: users A and B subscribed to one GUID and C to another; a broadcast for
                // the first GUID reaches A and B but not C.
                if (privateMessage.PowerSettingGuid == psGuid)
                {
                    DeliverEvent(privateMessage, id);
                }
            }
        }
        #endregion

        #region NotificationProvider overrides

        public override void Activate()
        {
            lock (_win32EventCore.Sync)
            {
                _win32EventCore.OnWin32MessagesReceived += OnMessageReceived;
            }
        }

        public override void Deactivate()
        {
            lock (_win32EventCore.Sync)
            {
                _win32EventCore.OnWin32MessagesReceived -= OnMessageReceived;
            }
        }

        public override void OnUserHandlerRegistration(Guid userId, object[] args)
        {
            // Anything other than exactly one Guid argument throws.
            if (args?.Length != 1 || args[0] is not Guid guid)
            {
                throw new ArgumentException("must be exact one argument of type Guid");
            }

            lock (_userMap)
            {
                _userMap[userId] = guid;
            }

            lock (_win32EventCore.Sync)
            {
                _win32EventCore.RegisterPowerSettingNotification(guid);
            }
        }

        public override void OnUserHandlerDeregistration(Guid userId, object[] args)
        {
            // Expects args[0] to be a Guid; that value, not the stored map entry, is deregistered
            // from the core.
            var guid = (Guid)args[0];

            lock (_userMap)
            {
                _userMap.Remove(userId);
            }

            lock (_win32EventCore.Sync)
            {
                _win32EventCore.DeregisterPowerSettingNotification(guid);
            }
        }

        #endregion

        #region NotificationProvider stuff

        public override void OnStop()
        {
            base.OnStop();

            // Runs after the base stop and tells the shared core to exit.
            _win32EventCore.Exit();
        }

        #endregion
    }
}
