using System;
using System.Collections.Generic;
using System.IO;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum
{
    /// <summary>
    /// Connection and store settings of one provider, built in Telemetry.OnStart.
    /// </summary>
    internal class PlatinumConfig
    {
        public Version ClientVersion { get; set; }

        public Onboarding Onboarding { get; set; }

        public DirectoryInfo OutputPath { get; set; }

        /// <summary>
        /// Events sent even while telemetry is off.
        /// </summary>
        public List<Event> PrivilegedEvents { get; set; }
    }
}
