using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torritix.Enterprise.Client.Framework.Contract.Analytics
{
    public enum WorkloadType
    {
        Cpu = 0,
        CPU = Cpu,
        Memory,
        MEMORY = Memory,
        Gpu,
        GPU = Gpu,
        Disk,
        STORAGE = Disk,
    }

    public enum SeriesType
    {
        Utilization = 0,
        Usage = Utilization,
        Temperature,
        Turbo,
        Boost = Turbo,
        Page,
        PagePerSecond = Page,
        MemoryUtilization,
        VRAM = MemoryUtilization,
        FanSpeed,
        Read,
        Write,
    }

    /// <summary>
    /// The workload report: per device, its utilization and the series sampled over the run.
    /// </summary>
    public sealed class WorkloadAnalysis
    {
        public List<Workload> Workloads { get; set; } = new List<Workload>();

        /// <summary>
        /// Writes the report as XML, making its folder if needed; false when it cannot be written.
        /// </summary>
        public bool Serialize(string path)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                new XElement("WorkloadAnalysis", Workloads.Select(workload => new XElement("Workload",
                    new XAttribute("Type", workload.Type),
                    new XAttribute("MaxUtilization", workload.MaxUtilization),
                    new XAttribute("AvgUtilization", workload.AvgUtilization),
                    workload.Series.Select(series => new XElement("Series",
                        new XAttribute("Type", series.Type),
                        series.Points.Select(point => new XElement("Point",
                            new XAttribute("Time", point.Time),
                            new XAttribute("Value", point.Value),
                            point.ProcessNames == null ? null : new XAttribute("ProcessNames", string.Join(";", point.ProcessNames))))))))).Save(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public sealed class Workload
    {
        public WorkloadType Type { get; set; }

        public double MaxUtilization { get; set; }

        public double AvgUtilization { get; set; }

        public List<Series> Series { get; set; } = new List<Series>();

        /// <summary>
        /// Adds a series of (time, value) samples; processNames, where given, names the processes
        /// that used the device most at a time.
        /// </summary>
        public void AddSeries(SeriesType type, SortedDictionary<double, double> values, SortedDictionary<double, string[]> processNames = null)
        {
            Series.Add(new Series
            {
                Type = type,
                Points = values.Select(item => new SeriesPoint
                {
                    Time = item.Key,
                    Value = item.Value,
                    ProcessNames = processNames != null && processNames.TryGetValue(item.Key, out var names) ? names : null,
                }).ToList(),
            });
        }
    }

    public sealed class Series
    {
        public SeriesType Type { get; set; }

        public List<SeriesPoint> Points { get; set; } = new List<SeriesPoint>();
    }

    public sealed class SeriesPoint
    {
        public double Time { get; set; }

        public double Value { get; set; }

        public string[] ProcessNames { get; set; }
    }
}
