namespace Torritix.GalveVex.Plugins.SystemNotification.Events
{
    /// <summary>The system is suspending, or resumed on its own.</summary>
    public sealed class SuspendResumeNotificationEvent : BaseEvent
    {
        public enum SuspendResumeType
        {
            Suspend,
            Resume
        }

        public SuspendResumeNotificationEvent(SuspendResumeType type, Win32MessageArgument message)
        {
            Type = type;
            Message = message;
        }

        public SuspendResumeType Type { get; }

        public Win32MessageArgument Message { get; }
    }
}
