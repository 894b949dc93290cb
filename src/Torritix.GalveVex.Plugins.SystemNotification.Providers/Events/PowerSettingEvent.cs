using System;

namespace Torritix.GalveVex.Plugins.SystemNotification.Events
{
    /// <summary>A power setting the user registered for changed.</summary>
    public sealed class PowerSettingEvent : BaseEvent
    {
        public PowerSettingEvent(Win32MessageArgument message, byte[] data, Guid powerSettingGuid)
        {
            Message = message;
            Data = data;
            PowerSettingGuid = powerSettingGuid;
        }

        public Win32MessageArgument Message { get; }

        /// <summary>The power setting's raw data.</summary>
        public byte[] Data { get; }

        public Guid PowerSettingGuid { get; }
    }
}
