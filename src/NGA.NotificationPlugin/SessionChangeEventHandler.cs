/*
 * Handles session-change events from the agent. On logoff, lock or disconnect it resolves the
 * session's SID and asks the stop-session service to stop notification handling for that user. The
 * other known reasons are only traced, and unknown ones are logged as errors. The SID look-up is
 * injected and may return null, and then nothing is stopped.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using System;

namespace NGA.NotificationPlugin
{
    internal class SessionChangeEventHandler
    {
        private IStopSession StopSession { get; }
        private ILog Log { get; }

        private Func<uint, string> GetSidForSessionIdFunc { get; }

        public SessionChangeEventHandler(
            IStopSession stopSession,
            ILog log,
            Func<uint, string> getSidForSessionIdFunc)
        {
            StopSession = stopSession;
            Log = log;
            GetSidForSessionIdFunc = getSidForSessionIdFunc;
        }

        public void OnSessionChangeEvent(object sender, EventManagerArgs e)
        {
            Log.Info($"OnSessionChangeEvent started");
            // Events of any other argument type are logged and ignored, so this handler can sit on
            // a general event without failing.
            if (e is not SessionChangeEventArgs args)
            {
                Log.Error("OnSessionChangeEvent: SessionChangeEventArgs not found");
                return;
            }

            // The session id is cast to uint because the SID look-up is keyed by an unsigned
            // session id.
            OnSessionChange(args.Description.Reason, (uint)args.Description.SessionId);
        }

        private void OnSessionChange(SessionChangeEventType descriptionReason, uint sessionId)
        {
            Log.Info($"OnSessionChange started");
            switch (descriptionReason)
            {
                case SessionChangeEventType.SESSION_LOGOFF:
                case SessionChangeEventType.SESSION_LOCK:
                case SessionChangeEventType.SESSION_DISCONNECT:
                    {
                        // Yields null when the look-up throws, since the injected function catches
                        // the error and returns null.
                        var sid = GetSidForSessionIdFunc.Invoke(sessionId);
                        // A null, empty or whitespace SID skips the stop call, so an unresolved
                        // session leaves nothing stopped.
                        if (!string.IsNullOrWhiteSpace(sid))
                        {
                            StopSession.StopSession(sid);
                        }

                        break;
                    }

                case SessionChangeEventType.SESSION_LOGON:
                case SessionChangeEventType.SESSION_UNLOCK:
                case SessionChangeEventType.SESSION_RECONNECT:
                case SessionChangeEventType.SESSION_UNKNOWN:
                case SessionChangeEventType.SESSION_REMOTE_CONTROL:
                case SessionChangeEventType.SESSION_CREATE:
                case SessionChangeEventType.SESSION_TERMINATE:
                    Log.Trace($"{nameof(OnSessionChange)}: ${descriptionReason} found");
                    break;
                // Reached only by enum values missing from both case lists; they are logged and
                // otherwise ignored.
                default:
                    Log.Error("OnSessionChange: Unknown SessionChangeEventType found");
                    break;
            }
        }
    }
}
