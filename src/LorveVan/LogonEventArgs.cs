using System;

namespace LorveVan
{
    public enum LogonEventType
    {
        /// <summary>The console moved to a session where nobody has logged on yet.</summary>
        BeforeUserLogon,

        /// <summary>A user logged on at a console that had no user.</summary>
        Logon,

        /// <summary>The console changed from one user session to another.</summary>
        SwitchedSessions
    }

    public sealed class LogonEventArgs : EventArgs
    {
        public LogonEventArgs(LogonEventType type, uint sessionId, string userName)
        {
            Type = type;
            SessionId = sessionId;
            UserName = userName;
        }

        public LogonEventType Type { get; }

        public uint SessionId { get; }

        public string UserName { get; }
    }
}
