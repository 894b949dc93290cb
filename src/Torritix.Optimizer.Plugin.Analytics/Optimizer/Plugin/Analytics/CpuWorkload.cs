/*
 * Holds CPU sample series that the workload report code fills and then reads. Each series is a
 * SortedDictionary keyed by a double, so its entries come out in ascending key order, and
 * PerformanceUtilizations keeps a PerformanceCounter array per key.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Optimizer.Plugin.Analytics
{
    /// <summary>
    /// The structure indicates CPU workload.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CpuWorkload
    {
        public SortedDictionary<double, double> Utilizations { get; } = new SortedDictionary<double, double>();
        public SortedDictionary<double, double> Temperatures { get; } = new SortedDictionary<double, double>();
        public SortedDictionary<double, double> Turbos { get; } = new SortedDictionary<double, double>();
        public SortedDictionary<double, PerformanceCounter[]> PerformanceUtilizations { get; } = new SortedDictionary<double, PerformanceCounter[]>();
    }
}
