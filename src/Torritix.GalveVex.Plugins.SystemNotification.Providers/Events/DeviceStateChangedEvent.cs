using System.Management;

namespace Torritix.GalveVex.Plugins.SystemNotification.Events
{
    /// <summary>A Plug and Play device (Win32_PnPEntity) was inserted or removed.</summary>
    public sealed class DeviceStateChangedEvent : BaseEvent
    {
        public enum DeviceState
        {
            Insertion,
            Removal
        }

        public DeviceStateChangedEvent(DeviceState state, PropertyDataCollection properties)
        {
            State = state;
            Properties = properties;
        }

        public DeviceState State { get; }

        /// <summary>The Win32_PnPEntity's properties.</summary>
        public PropertyDataCollection Properties { get; }
    }
}
