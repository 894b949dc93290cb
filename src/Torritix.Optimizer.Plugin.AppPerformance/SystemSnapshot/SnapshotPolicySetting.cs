using System;
using System.Collections.Generic;
using Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement;

namespace Torritix.Optimizer.Plugin.AppPerformance.SystemSnapshot
{
    public class SnapshotPolicySetting
    {
        /// <summary>
        /// Identifies the profile template that the Knobs list was taken from.
        /// </summary>
        public Guid TemplateGuid { get; set; }
        public PolicyType Type { get; set; }
        // contains knob list which applied for current profile template only, collected when policy status is ready/to expire 
        public Dictionary<string, SnapshotKnobItem> Knobs { get; set; }
    }
}
