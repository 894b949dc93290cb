using System.Runtime.InteropServices;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Facts about the running system.
    /// </summary>
    public sealed class Platform
    {
        public static Platform Instance { get; } = new Platform();

        private Platform()
        {
        }

        /// <summary>
        /// Session of the user at the console; 0xFFFFFFFF when none is attached. Linux has no
        /// console session: there it is the session of this process, that of its user's login.
        /// </summary>
        public uint GetActiveUserSessionId()
        {
            if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
            {
                int session = getsid(0);
                return session > 0 ? (uint)session : uint.MaxValue;
            }

            return WTSGetActiveConsoleSessionId();
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("libc")]
        private static extern int getsid(int pid);
    }
}
