namespace Torritix.GalveVex.Plugins.SystemNotification.Events
{
    /// <summary>The lid was opened or closed.</summary>
    public sealed class LidStateChangedEvent : BaseEvent
    {
        public enum LidState
        {
            Close,
            Open
        }

        public LidStateChangedEvent(LidState state, Win32MessageArgument message, byte[] data)
        {
            State = state;
            Message = message;
            Data = data;
        }

        public LidState State { get; }

        public Win32MessageArgument Message { get; }

        /// <summary>The power setting's raw data.</summary>
        public byte[] Data { get; }

        /// <summary>What a user may register with.</summary>
        public sealed class UserArgument
        {
            /// <summary>Whether the user gets the last known state when it activates.</summary>
            public bool RequestCurrentStateEvent { get; set; }
        }
    }
}
