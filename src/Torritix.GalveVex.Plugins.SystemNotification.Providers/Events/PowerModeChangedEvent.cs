using Microsoft.Win32;

namespace Torritix.GalveVex.Plugins.SystemNotification.Events
{
    /// <summary>The system resumes, suspends or changed its power status.</summary>
    public sealed class PowerModeChangedEvent : BaseEvent
    {
        public PowerModeChangedEvent(PowerModes mode)
        {
            Mode = mode;
        }

        public PowerModes Mode { get; }
    }
}
