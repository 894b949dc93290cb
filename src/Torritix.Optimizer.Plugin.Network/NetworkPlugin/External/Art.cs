/*
 * Keeps a static logger supplied through SetLogger and pushes a value to
 * Network._IntelConnect.UpdateArt. Make returns an empty string whatever its argument, so Strobe,
 * when Network._ICMMode is false, sets UpdateArt to that empty string; Strobe returns null either
 * way.
 */
using System;

namespace NetworkPlugin.External
{
    using Torritix.Obviria.Logger;
    using System.Diagnostics;

    internal class Art
    {
        /// <summary>
        /// Stays null until SetLogger runs.
        /// </summary>
        private static ILog _Logger = null;
        private static int _ProcessId = Process.GetCurrentProcess().Id;
        private static Guid _InstanceGuid = Guid.NewGuid();

        /// <summary>
        /// Sets the logger interface
        /// </summary>
        /// <param name="Logger">Instance of <see cref="ILog"></see></param>
        public static void SetLogger(ILog Logger)
        {
            _Logger = Logger;
        }

        internal static string Make(string mx = null)
        {
            return "";
        }

        internal static string Strobe(string x)
        {
            if (!Network._ICMMode)
            {
                Network._IntelConnect.UpdateArt = Art.Make(x);
            }
            return null;
        }
    }
}
