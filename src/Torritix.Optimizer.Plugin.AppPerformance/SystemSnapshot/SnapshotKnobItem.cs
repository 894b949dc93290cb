using Torritix.Optimizer.Plugin.AppPerformance.Utility;

namespace Torritix.Optimizer.Plugin.AppPerformance.SystemSnapshot
{
    /// <summary>
    /// Pairs a knob name with the default value from the profile template; both are kept as plain
    /// strings.
    /// </summary>
    public class SnapshotKnobItem
    {
        // contains knob name and default knob value in profile template
        public string KnobName { get; set; }
        public string KnobValue { get; set; }
    }
}
