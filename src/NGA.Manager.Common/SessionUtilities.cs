/*
 * Reports whether a Terminal Services session is active by asking Wtsapi32 for the session's
 * connection state and comparing it with the active value.
 */
using System;
using System.Runtime.InteropServices;

namespace NGA.Manager.Common
{
    public partial class SessionUtilities
    {
        enum WtsConnectStateClass
        {
            /// <summary>
            /// Implicitly zero, the connection state that counts as active.
            /// </summary>
            WtsActive,
        }
        enum WtsInfoClass
        {
            WtsConnectState = 8
        }
        [DllImport("Wtsapi32.dll", EntryPoint = nameof(WTSQuerySessionInformation))]
        private static extern uint WTSQuerySessionInformation(IntPtr hServer, uint sessionId, WtsInfoClass wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        public static bool IsSessionActive(uint sessionId)
        {
            // IntPtr.Zero selects the local server, and the native call allocates the buffer.
            var result = WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WtsConnectState, out var buffer, out var bytesReturned);
            // A zero return means the query failed, for example for an unknown session id.
            if (result == 0)
            {
                throw new InvalidOperationException($"Cannot find connect state for sessionId");
            }
            // The connection state is one 32-bit value, so any other size cannot be read as it.
            if (bytesReturned != 4)
            {
                throw new InvalidOperationException("Wrong number of bytes in buffer");
            }
            // The state is read before the buffer is freed, because freed memory must not be read.
            var connectState = Marshal.ReadInt32(buffer);
            WTSFreeMemory(buffer);

            return connectState == (int)WtsConnectStateClass.WtsActive;
        }
    }
}
