/*
 * Holds disk samples as separate series sorted by a double key. GetPerformanceData fills the two
 * per-process series, keyed by minutes since the analysis start, and adds only the first non-empty
 * top list it sees for each key.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Optimizer.Plugin.Analytics
{
    [ExcludeFromCodeCoverage]
    public class DiskWorkload
    {
        public SortedDictionary<double, double> Reads { get; } = new SortedDictionary<double, double>();
        public SortedDictionary<double, double> Writes { get; } = new SortedDictionary<double, double>();
        public SortedDictionary<double, double> Temperatures { get; } = new SortedDictionary<double, double>();

        public SortedDictionary<double, PerformanceCounter[]> PerformanceReadUtilizations { get; } = new SortedDictionary<double, PerformanceCounter[]>();
        public SortedDictionary<double, PerformanceCounter[]> PerformanceWriteUtilizations { get; } = new SortedDictionary<double, PerformanceCounter[]>();
    }
}
