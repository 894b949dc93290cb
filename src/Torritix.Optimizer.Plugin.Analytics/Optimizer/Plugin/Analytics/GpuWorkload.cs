/*
 * Holds one GPU sampling run as six get-only sorted dictionaries keyed by a double, so each series
 * enumerates in ascending key order. Since the properties have no setters, callers fill the
 * collections in place rather than replacing them.
 */
namespace Torritix.Optimizer.Plugin.Analytics
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class GpuWorkload
    {
        public SortedDictionary<double, double> Utilizations { get; } = new SortedDictionary<double, double>();

        public SortedDictionary<double, double> Memories { get; } = new SortedDictionary<double, double>();

        public SortedDictionary<double, double> Temperatures { get; } = new SortedDictionary<double, double>();

        public SortedDictionary<double, double> FanSpeeds { get; } = new SortedDictionary<double, double>();

        /// <summary>
        /// Unlike the four numeric series, these two map each key to an array of PerformanceCounter
        /// entries rather than to a single value.
        /// </summary>
        public SortedDictionary<double, PerformanceCounter[]> PerformanceUtilizations { get; } = new SortedDictionary<double, PerformanceCounter[]>();

        public SortedDictionary<double, PerformanceCounter[]> PerformanceMemoryUtilizations { get; } = new SortedDictionary<double, PerformanceCounter[]>();
    }
}
