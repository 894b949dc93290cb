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

        /// <summary>Session of the user at the console; 0xFFFFFFFF when none is attached.</summary>
        public uint GetActiveUserSessionId()
        {
            return WTSGetActiveConsoleSessionId();
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();
    }
}
