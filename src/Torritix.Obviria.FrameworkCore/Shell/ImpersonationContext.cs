using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Torritix.Obviria.FrameworkCore.Shell
{
    /// <summary>
    /// Runs code as the user of the active console session, so that a service reaches the network
    /// with that user's identity and proxy.
    /// </summary>
    public sealed class ImpersonationContext
    {
        private const uint NO_SESSION = 0xFFFFFFFF;

        /// <summary>
        /// Null when no user token could be had; the code then runs as the process itself.
        /// </summary>
        private readonly WindowsIdentity _Identity;

        private ImpersonationContext(WindowsIdentity identity)
        {
            _Identity = identity;
        }

        /// <summary>
        /// Takes the token of the user logged on at the console. With nobody logged on, without the
        /// right to query tokens, or where the session API is missing, there is no user to act as.
        /// </summary>
        public static ImpersonationContext FromCurrentSession()
        {
            try
            {
                uint sessionId = WTSGetActiveConsoleSessionId();
                if (sessionId != NO_SESSION && WTSQueryUserToken(sessionId, out IntPtr token))
                {
                    try
                    {
                        return new ImpersonationContext(new WindowsIdentity(token));
                    }
                    finally
                    {
                        CloseHandle(token);
                    }
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }

            return new ImpersonationContext(null);
        }

        /// <summary>
        /// Acts as the session user until the result is disposed.
        /// </summary>
        public IDisposable Impersonate()
        {
            return _Identity == null ? Disposable.Create(() => { }) : (IDisposable)_Identity.Impersonate();
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
