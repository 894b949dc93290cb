/*
 * Custom log levels for gains events: one level per gains category, numbered 8010 to 8070 in steps
 * of 10, and a separate cumulative level at 9000.
 */
using Torritix.Obviria.Logger;

namespace Torritix.Optimizer.Environment.Extension
{
    public static class GainsLogLevel
    {
        public static readonly LogLevel PowerGains = new LogLevel(8010, nameof(PowerGains));
        public static readonly LogLevel AppPerfGains = new LogLevel(8020, nameof(AppPerfGains));
        public static readonly LogLevel NetworkGains = new LogLevel(8030, nameof(NetworkGains));
        public static readonly LogLevel UPDGains = new LogLevel(8040, nameof(UPDGains));
        public static readonly LogLevel AudioGains = new LogLevel(8050, nameof(AudioGains));
        public static readonly LogLevel CollaborationGains = new LogLevel(8060, nameof(CollaborationGains));
        public static readonly LogLevel AdaptiveWorkloadOptimizationGains = new LogLevel(8070, nameof(AdaptiveWorkloadOptimizationGains));
        /// <summary>
        /// Every cumulative gains event uses this level whatever its GainsType, and the type is
        /// stored as an event property instead.
        /// </summary>
        public static readonly LogLevel CumulativeGains = new LogLevel(9000, nameof(CumulativeGains));
    }
}
