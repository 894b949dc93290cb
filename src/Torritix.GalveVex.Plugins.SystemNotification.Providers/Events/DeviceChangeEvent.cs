using System;
using System.Collections.Generic;

namespace Torritix.GalveVex.Plugins.SystemNotification.Events
{
    /// <summary>A device interface of a class the user registered for arrived or was removed.</summary>
    public sealed class DeviceChangeEvent : BaseEvent
    {
        public enum ChangeType
        {
            Arrival,
            RemoveComplete
        }

        public DeviceChangeEvent(ChangeType change, Guid classId, string deviceName)
        {
            Change = change;
            ClassId = classId;
            DeviceName = deviceName;
        }

        public ChangeType Change { get; }

        public Guid ClassId { get; }

        /// <summary>The device interface's path.</summary>
        public string DeviceName { get; }

        /// <summary>What a user registers with: the device interface classes it wants to hear of.</summary>
        public sealed class UserArgument
        {
            public List<DeviceClass> DeviceList { get; set; } = new();
        }

        public sealed class DeviceClass
        {
            public Guid ClassId { get; set; }
        }
    }
}
