using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using PInvoke;

using BaseDeviceChangeEvent = Torritix.GalveVex.Plugins.SystemNotification.Events.DeviceChangeEvent;

namespace Torritix.GalveVex.Plugins.SystemNotification.Providers
{
    internal partial class DeviceChangeEventProvider
    {
        /// <summary>
        /// Turns the arrival or removal of a device interface into an event for each user that
        /// registered for the interface's class.
        /// </summary>
        private void OnMessageReceived(object sender, Win32MessageArgument msg)
        {
            if (msg.Message != User32.Constants.WM_DEVICECHANGE)
            {
                return;
            }

            BaseDeviceChangeEvent.ChangeType change;
            switch ((int)msg.WParam)
            {
                case User32.Constants.DBT_DEVICEARRIVAL:
                    change = BaseDeviceChangeEvent.ChangeType.Arrival;
                    break;

                case User32.Constants.DBT_DEVICEREMOVECOMPLETE:
                    change = BaseDeviceChangeEvent.ChangeType.RemoveComplete;
                    break;

                default:
                    return;
            }

            // DEV_BROADCAST_HDR: size, then the device type; only device interfaces carry a class.
            var header = (nint)msg.LParam;
            if (header == 0 || Marshal.ReadInt32(header, 4) != User32.Constants.DBT_DEVTYP_DEVICEINTERFACE)
            {
                return;
            }

            var broadcast = Marshal.PtrToStructure<User32.DEV_BROADCAST_DEVICEINTERFACE>(header);
            string deviceName = Marshal.PtrToStringUni(header + Marshal.OffsetOf<User32.DEV_BROADCAST_DEVICEINTERFACE>(nameof(User32.DEV_BROADCAST_DEVICEINTERFACE.dbcc_name)).ToInt32());
            var evt = new BaseDeviceChangeEvent(change, broadcast.dbcc_classguid, deviceName);

            List<Guid> receivers;
            lock (_userMap)
            {
                receivers = _userMap
                    .Where(user => user.Value.DeviceList.Any(dev => dev.ClassId == evt.ClassId))
                    .Select(user => user.Key)
                    .ToList();
            }

            _log.Debug($"DeviceChangeEvent {change} of {evt.ClassId} is to be delivered to {receivers.Count} user(s)");
            receivers.ForEach(id => DeliverEvent(evt, id));
        }
    }
}
