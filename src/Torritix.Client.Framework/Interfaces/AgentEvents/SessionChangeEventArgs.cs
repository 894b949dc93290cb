using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Interfaces.AgentEvents
{
    /// <summary>
    /// Why a session changed. Callers use two spellings; both name the same value.
    /// </summary>
    public enum SessionChangeEventType
    {
        SESSION_UNKNOWN,
        SESSION_CONNECT,
        SESSION_DISCONNECT,
        SESSION_REMOTE_CONTROL,
        SESSION_LOGON,
        SESSION_LOGOFF,
        SESSION_LOCK,
        SESSION_UNLOCK,
        SESSION_CREATE,
        SESSION_TERMINATE,
        SESSION_RECONNECT = SESSION_CONNECT,
        SessionConnect = SESSION_CONNECT,
        SessionDisconnect = SESSION_DISCONNECT,
        SessionLogon = SESSION_LOGON,
        SessionLogoff = SESSION_LOGOFF,
        SessionLock = SESSION_LOCK,
        SessionUnlock = SESSION_UNLOCK
    }

    /// <summary>A session change: its reason and the session it concerns.</summary>
    public class SessionChangeInfo
    {
        public SessionChangeInfo(SessionChangeEventType reason, int sessionId)
        {
            Reason = reason;
            SessionId = sessionId;
        }

        public SessionChangeEventType Reason { get; }
        public int SessionId { get; }
    }

    /// <summary>
    /// Data of the agent's session change event ({B1F1608F-D309-4190-BDC0-80EBF85FD4BD}).
    /// </summary>
    public class SessionChangeEventArgs : EventManagerArgs
    {
        public SessionChangeEventArgs(SessionChangeInfo description)
        {
            Description = description;
        }

        public SessionChangeInfo Description { get; }
    }
}
