// Stands in for the analytics of the data platform (DTP), a separate program of the maker that this
// tree does not hold: works out each analysis over a time range from the periodic samples taken
// from this machine's figures (shares of the samples in each band, averages, extremes; the battery
// sessions by 024's state-time estimation).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using Torritix.GalveVex.Common.Utilities.Helpers;

namespace DataPlatform
{
    internal static class AnalyticsCalculator
    {
        private const double MegaBytes = 1024 * 1024;

        /// <summary>
        /// Each analysis with the datatypes sampled for it.
        /// </summary>
        public static readonly Dictionary<Type, Type[]> Sources = new Dictionary<Type, Type[]>
        {
            [typeof(CpuAnalysis)] = new[] { typeof(CpuDynamicData) },
            [typeof(MemoryAnalysis)] = new[] { typeof(MemoryDynamicInfo) },
            [typeof(PhysicalDiskAnalysis)] = new[] { typeof(PhysicalDiskDynamicInfo), typeof(DiskTransfer) },
            [typeof(OsSystemPerfAnalysis)] = new[] { typeof(SystemLoad) },
            [typeof(BatterySessionAnalysis)] = new[] { typeof(PowerSource) },
        };

        /// <summary>
        /// The analysis items, stamped with the end of the range; none without samples in it.
        /// </summary>
        public static List<StampedDatatypeItem> Calculate(Type analysis, Func<Type, List<StampedDatatypeItem>> samples, DateTimeOffset fromTime, DateTimeOffset toTime)
        {
            IEnumerable<(string ItemId, object Value)> results;
            if (analysis == typeof(CpuAnalysis))
            {
                results = Cpu(samples(typeof(CpuDynamicData)));
            }
            else if (analysis == typeof(MemoryAnalysis))
            {
                results = Memory(Values<MemoryDynamicInfo>(samples(typeof(MemoryDynamicInfo))));
            }
            else if (analysis == typeof(PhysicalDiskAnalysis))
            {
                results = Disks(samples(typeof(PhysicalDiskDynamicInfo)), samples(typeof(DiskTransfer)));
            }
            else if (analysis == typeof(OsSystemPerfAnalysis))
            {
                results = SystemPerformance(Values<SystemLoad>(samples(typeof(SystemLoad))));
            }
            else
            {
                results = Battery(samples(typeof(PowerSource)), fromTime, toTime);
            }

            return results.Select(result => new StampedDatatypeItem { ItemId = result.ItemId, Timestamp = toTime, Value = result.Value }).ToList();
        }

        private static List<T> Values<T>(List<StampedDatatypeItem> items)
        {
            return items.Select(item => (T)item.Value).ToList();
        }

        /// <summary>
        /// The share of the values in the band, in percent.
        /// </summary>
        private static double Share<T>(List<T> values, Func<T, bool> inBand)
        {
            return Math.Round(100.0 * values.Count(inBand) / values.Count, 2);
        }

        private static Statistics Statistics(List<double> values)
        {
            return new Statistics { Minimum = values.Min(), Maximum = values.Max(), Average = Math.Round(values.Average(), 2) };
        }

        /// <summary>
        /// "Cpu_total": the shares of its load bands and, per logical processor, its load.
        /// </summary>
        private static IEnumerable<(string, object)> Cpu(List<StampedDatatypeItem> items)
        {
            var loads = items.GroupBy(item => item.ItemId).ToDictionary(group => group.Key, group => group.Select(item => ((CpuDynamicData)item.Value).Processors[0].PercentProcessorTime ?? 0).ToList());
            if (!loads.TryGetValue("Cpu_total", out var total))
            {
                yield break;
            }

            yield return ("Cpu_total", new CpuAnalysis
            {
                TotalPhysicalProcessor = new ProcessorUsageAnalysis
                {
                    Usage0InPct = Share(total, load => load < 1),
                    Usage1To20InPct = Share(total, load => load >= 1 && load <= 20),
                    Usage21To40InPct = Share(total, load => load > 20 && load <= 40),
                    Usage41To60InPct = Share(total, load => load > 40 && load <= 60),
                    Usage61To80InPct = Share(total, load => load > 60 && load <= 80),
                    Usage81To100InPct = Share(total, load => load > 80),
                },
                LogicalProcessors = loads.Where(processor => processor.Key != "Cpu_total")
                    .OrderBy(processor => int.Parse(processor.Key.Substring("Cpu_".Length), CultureInfo.InvariantCulture))
                    .Select(processor => new LogicalProcessorAnalysis
                    {
                        Name = "CPU " + processor.Key.Substring("Cpu_".Length),
                        AverageCpuUsed = Math.Round(processor.Value.Average(), 2),
                        UsageStatistics = Statistics(processor.Value),
                    }).ToList(),
            });
        }

        /// <summary>
        /// The shares of the available-memory bands, 256 MB wide up to 3072 MB.
        /// </summary>
        private static IEnumerable<(string, object)> Memory(List<MemoryDynamicInfo> samples)
        {
            if (samples.Count == 0)
            {
                yield break;
            }

            var available = samples.Select(sample => (sample.FreeMemoryInKiloBytes ?? 0) / 1024.0).ToList();
            double Band(int index) => Share(available, megaBytes => megaBytes >= 256 * index && megaBytes < 256 * (index + 1));
            yield return ("Memory", new MemoryAnalysis
            {
                Available = new MemoryAvailability
                {
                    Memory0To256MbInPct = Band(0),
                    Memory256To512MbInPct = Band(1),
                    Memory512To768MbInPct = Band(2),
                    Memory768To1024MbInPct = Band(3),
                    Memory1024To1280MbInPct = Band(4),
                    Memory1280To1536MbInPct = Band(5),
                    Memory1536To1792MbInPct = Band(6),
                    Memory1792To2048MbInPct = Band(7),
                    Memory2048To2304MbInPct = Band(8),
                    Memory2304To2560MbInPct = Band(9),
                    Memory2560To2816MbInPct = Band(10),
                    Memory2816To3072MbInPct = Band(11),
                    MemoryGT3072MbInPct = Share(available, megaBytes => megaBytes >= 3072),
                },
            });
        }

        /// <summary>
        /// Per disk: the bytes moved, and its average read, write and idle time shares.
        /// </summary>
        private static IEnumerable<(string, object)> Disks(List<StampedDatatypeItem> dynamics, List<StampedDatatypeItem> transfers)
        {
            foreach (var disk in dynamics.GroupBy(item => item.ItemId))
            {
                var moved = Values<DiskTransfer>(transfers.Where(item => item.ItemId == disk.Key).ToList());
                var times = Values<PhysicalDiskDynamicInfo>(disk.ToList());
                yield return (disk.Key, new PhysicalDiskAnalysis
                {
                    TotalByteReadInMB = Math.Round(moved.Sum(transfer => transfer.BytesRead) / MegaBytes, 2),
                    TotalByteWriteInMB = Math.Round(moved.Sum(transfer => transfer.BytesWritten) / MegaBytes, 2),
                    ReadTimePercentageAvg = Math.Round(times.Average(time => time.ReadTimePercentage ?? 0), 2),
                    WriteTimePercentageAvg = Math.Round(times.Average(time => time.WriteTimePercentage ?? 0), 2),
                    IdleTimePercentageAvg = moved.Count == 0 ? (double?)null : Math.Round(moved.Average(transfer => transfer.IdlePercentage), 2),
                });
            }
        }

        /// <summary>
        /// The shares of the processor queue lengths, and the thread count's extremes and average.
        /// </summary>
        private static IEnumerable<(string, object)> SystemPerformance(List<SystemLoad> samples)
        {
            if (samples.Count == 0)
            {
                yield break;
            }

            var queue = samples.Select(sample => sample.QueueLength).ToList();
            yield return ("System", new OsSystemPerfAnalysis
            {
                PQL = new ProcessorQueueLength
                {
                    Length0InPct = Share(queue, length => length == 0),
                    Length1InPct = Share(queue, length => length == 1),
                    Length2InPct = Share(queue, length => length == 2),
                    Length3InPct = Share(queue, length => length == 3),
                    Length4InPct = Share(queue, length => length == 4),
                    Length5InPct = Share(queue, length => length == 5),
                    Length6To10InPct = Share(queue, length => length >= 6 && length <= 10),
                    Length11To20InPct = Share(queue, length => length >= 11 && length <= 20),
                    LengthGT20InPct = Share(queue, length => length > 20),
                },
                ThreadCount = new ThreadCountAnalysis { Statistics = Statistics(samples.Select(sample => (double)sample.ThreadCount).ToList()) },
            });
        }

        /// <summary>
        /// The hours on mains power and on battery in the range, as 024's state-time estimation makes
        /// them out of the power-source samples (taken every sample interval), and their sum.
        /// </summary>
        private static IEnumerable<(string, object)> Battery(List<StampedDatatypeItem> samples, DateTimeOffset fromTime, DateTimeOffset toTime)
        {
            if (samples.Count == 0)
            {
                yield break;
            }

            var interval = samples.Zip(samples.Skip(1), (first, next) => next.Timestamp - first.Timestamp).Where(gap => gap > TimeSpan.Zero).DefaultIfEmpty(Platform.DefaultInterval).Min();
            var events = samples.Select(sample => (sample.Timestamp, ((PowerSource)sample.Value).OnAc ? StateTimeEstimationHelper.Event.State1 : StateTimeEstimationHelper.Event.State2, (TimeSpan?)null));
            var (onAc, onBattery, _) = StateTimeEstimationHelper.Estimate(fromTime, toTime, events, interval, null);
            var hoursOnAc = Math.Round(onAc.Sessions.Sum(session => session.EstimatedLength.TotalHours), 2);
            var hoursOnBattery = Math.Round(onBattery.Sessions.Sum(session => session.EstimatedLength.TotalHours), 2);
            yield return ("Battery", new BatterySessionAnalysis { HoursOn = Math.Round(hoursOnAc + hoursOnBattery, 2), HoursOnAc = hoursOnAc, HoursOnBattery = hoursOnBattery });
        }
    }
}
