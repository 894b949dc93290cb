using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace NGA.Manager.Common
{
    public partial class SessionUtilities
    {
        private const int WtsUserName = 5;
        private const int WtsDomainName = 7;

        [DllImport("Wtsapi32.dll", EntryPoint = "WTSQuerySessionInformationW", CharSet = CharSet.Unicode)]
        private static extern bool WTSQuerySessionString(IntPtr hServer, uint sessionId, int wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("Wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        /// <summary>
        /// The SID of the user logged on to a session; null when no user is.
        /// </summary>
        public static string GetSidForSessionId(uint sessionId)
        {
            string user = QuerySessionString(sessionId, WtsUserName);
            if (string.IsNullOrEmpty(user))
            {
                return null;
            }

            var account = new NTAccount(QuerySessionString(sessionId, WtsDomainName), user);
            return account.Translate(typeof(SecurityIdentifier)).Value;
        }

        private static string QuerySessionString(uint sessionId, int infoClass)
        {
            if (!WTSQuerySessionString(IntPtr.Zero, sessionId, infoClass, out var buffer, out _))
            {
                throw new InvalidOperationException($"Cannot query session {sessionId}");
            }

            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }
    }
}
