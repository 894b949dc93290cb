/*
 * Holds memory samples as series sorted by a double key. GetPerformanceData adds the top memory
 * processes to PerformanceUtilizations, one array for each minute offset from the analysis start.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Optimizer.Plugin.Analytics
{
    [ExcludeFromCodeCoverage]
    public class MemoryWorkload
    {
        public SortedDictionary<double, double> Utilizations { get; } = new SortedDictionary<double, double>();
        public SortedDictionary<double, double> PagePerSeconds { get; } = new SortedDictionary<double, double>();

        public SortedDictionary<double, PerformanceCounter[]> PerformanceUtilizations { get; } = new SortedDictionary<double, PerformanceCounter[]>();
    }
}
