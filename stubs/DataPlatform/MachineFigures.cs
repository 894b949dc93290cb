// Stands in for the collectors of the data platform (DTP), a separate program of the maker that this
// tree does not hold. Reads this machine's own figures from Linux's /proc and /sys: processor count
// and load, memory, disks, processes, temperatures, batteries. A figure the machine does not show
// gives no item.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;

namespace DataPlatform
{
    /// <summary>
    /// Bytes moved by a disk and its idle share since the previous reading; the disk analytics
    /// are worked out from it.
    /// </summary>
    internal sealed class DiskTransfer
    {
        public double BytesRead { get; set; }

        public double BytesWritten { get; set; }

        public double IdlePercentage { get; set; }
    }

    /// <summary>
    /// Threads waiting for a processor and all threads, for the system performance analytics.
    /// </summary>
    internal sealed class SystemLoad
    {
        public int QueueLength { get; set; }

        public int ThreadCount { get; set; }
    }

    /// <summary>
    /// Whether the machine runs on mains power, for the battery session analytics.
    /// </summary>
    internal sealed class PowerSource
    {
        public bool OnAc { get; set; }
    }

    /// <summary>
    /// Reads one datatype's items. Rates (processor load, paging, disk time, process time) are taken
    /// over the time since the previous reading of the same counters; the first reading only
    /// starts them.
    /// </summary>
    internal sealed class MachineFigures
    {
        private const double SectorBytes = 512;
        private const double ClockTicksPerSecond = 100;
        private const string PowerSupplies = "/sys/class/power_supply";

        private readonly Dictionary<string, (DateTimeOffset Time, double[] Counters)> _Previous = new Dictionary<string, (DateTimeOffset, double[])>();
        private Dictionary<int, double> _ProcessTimes = new Dictionary<int, double>();
        private DateTimeOffset _ProcessTime;

        public MachineFigures()
        {
            Readers = new Dictionary<Type, Func<DateTimeOffset, IEnumerable<(string ItemId, object Value)>>>
            {
                [typeof(SystemInformation)] = _ => One("System", new SystemInformation { Name = ReadLine("/sys/class/dmi/id/product_name") ?? Environment.MachineName, SystemName = Environment.MachineName }),
                [typeof(OperatingSystemInfo)] = _ => One("OperatingSystem", new OperatingSystemInfo { OSVersion = OsName() }),
                [typeof(MemoryStaticInfo)] = _ => One("Memory", new MemoryStaticInfo { TotalCapacityInBytes = (long)(MemInfo()["MemTotal"] * 1024) }),
                [typeof(PhysicalDiskStaticInfo)] = _ => Disks().Select(disk => (disk, (object)new PhysicalDiskStaticInfo
                {
                    Name = disk,
                    MakeModel = (ReadLine($"/sys/block/{disk}/device/vendor") + " " + ReadLine($"/sys/block/{disk}/device/model")).Trim(),
                    Size = (long)(Number(ReadLine($"/sys/block/{disk}/size")) * SectorBytes / 1024 / 1024),
                })),
                [typeof(BatteryStaticData)] = _ => Batteries().Select(battery => (Path.GetFileName(battery), (object)new BatteryStaticData
                {
                    Name = ReadLine(battery + "/model_name"),
                    Manufacturer = ReadLine(battery + "/manufacturer"),
                    SerialNumber = long.TryParse(ReadLine(battery + "/serial_number"), out var serial) ? serial : (long?)null,
                    FullChargeCapacityInmAh = MilliAmpereHours(battery + "/charge_full"),
                    DesignCapacityInmAh = MilliAmpereHours(battery + "/charge_full_design"),
                    Chemistry = ReadLine(battery + "/technology"),
                })),
                [typeof(CpuDynamicData)] = ReadProcessors,
                [typeof(MemoryDynamicInfo)] = ReadMemory,
                [typeof(PhysicalDiskDynamicInfo)] = now => ReadDisks(now, "disk:").Select(disk => (disk.Disk, (object)disk.Dynamic)),
                [typeof(DiskTransfer)] = now => ReadDisks(now, "transfer:").Select(disk => (disk.Disk, (object)disk.Transfer)),
                [typeof(ThermalInfo)] = _ => CpuTemperature() is double temperature ? One("Cpu", new ThermalInfo { Location = ThermalLocation.Cpu, TemperatureInCelsius = temperature }) : None,
                [typeof(CpuThermalData)] = _ => CpuTemperature() is double temperature ? One("Cpu", new CpuThermalData { PackageTemperatureInCelsius = (int)temperature, MaximumJunctionTemperatureInCelsius = CpuCriticalTemperature() }) : None,
                [typeof(ProcessInformationSet)] = ReadProcesses,
                [typeof(SystemLoad)] = _ => One("System", ReadLoad()),
                [typeof(PowerSource)] = _ => One("System", new PowerSource { OnAc = OnAc() }),
                // Disk health (SMART) and graphics figures come from vendor tools this machine does
                // not have.
                [typeof(SmartDynamicInfo)] = _ => None,
                [typeof(SmartNvmeInfo)] = _ => None,
                [typeof(NvidiaGraphicDynamicInfo)] = _ => None,
                [typeof(AmdGraphicDynamicInfo)] = _ => None,
            };
        }

        /// <summary>
        /// True where the figures can be read.
        /// </summary>
        public static bool IsAvailable => File.Exists("/proc/stat");

        /// <summary>
        /// The datatypes this platform knows, with their readers.
        /// </summary>
        public Dictionary<Type, Func<DateTimeOffset, IEnumerable<(string ItemId, object Value)>>> Readers { get; }

        private static IEnumerable<(string, object)> None => Enumerable.Empty<(string, object)>();

        private static IEnumerable<(string, object)> One(string itemId, object value)
        {
            yield return (itemId, value);
        }

        /// <summary>
        /// The change of each counter since the previous reading under the key, and the seconds in
        /// between; null the first time.
        /// </summary>
        private double[] Delta(string key, DateTimeOffset now, double[] counters, out double seconds)
        {
            lock (_Previous)
            {
                var found = _Previous.TryGetValue(key, out var last);
                _Previous[key] = (now, counters);
                seconds = found ? (now - last.Time).TotalSeconds : 0;
                if (!found || seconds <= 0)
                {
                    return null;
                }

                return counters.Select((counter, index) => counter - last.Counters[index]).ToArray();
            }
        }

        /// <summary>
        /// "Cpu_total" and one item per logical processor ("Cpu_0", ...), each with its share of
        /// busy time.
        /// </summary>
        private IEnumerable<(string, object)> ReadProcessors(DateTimeOffset now)
        {
            foreach (var fields in File.ReadAllLines("/proc/stat").Where(line => line.StartsWith("cpu")).Select(Fields))
            {
                var times = fields.Skip(1).Take(8).Select(Number).ToArray();
                // user nice system idle iowait irq softirq steal: idle and iowait are not busy.
                var total = times.Sum();
                var delta = Delta(fields[0], now, new[] { total - times[3] - times[4], total }, out _);
                if (delta == null || delta[1] <= 0)
                {
                    continue;
                }

                var itemId = fields[0] == "cpu" ? "Cpu_total" : "Cpu_" + fields[0].Substring(3);
                var data = new CpuDynamicData();
                data.Processors.Add(new ProcessorDynamicInfo { PercentProcessorTime = Math.Round(100 * delta[0] / delta[1], 2) });
                yield return (itemId, data);
            }
        }

        /// <summary>
        /// Available memory and the pages read or written per second to resolve hard faults.
        /// </summary>
        private IEnumerable<(string, object)> ReadMemory(DateTimeOffset now)
        {
            var vmstat = File.ReadAllLines("/proc/vmstat").Select(Fields).ToDictionary(fields => fields[0], fields => Number(fields[1]));
            var pages = new[] { "pgmajfault", "pswpin", "pswpout" }.Sum(name => vmstat.TryGetValue(name, out var value) ? value : 0);
            var delta = Delta("paging", now, new[] { pages }, out var seconds);
            return One("Memory", new MemoryDynamicInfo
            {
                FreeMemoryInKiloBytes = (long)MemInfo()["MemAvailable"],
                PagesPerSecond = delta == null ? (double?)null : Math.Round(delta[0] / seconds, 2),
            });
        }

        /// <summary>
        /// Each datatype keeps its own previous reading (under its key), so both rates span the
        /// time since that datatype was read.
        /// </summary>
        private List<(string Disk, PhysicalDiskDynamicInfo Dynamic, DiskTransfer Transfer)> ReadDisks(DateTimeOffset now, string key)
        {
            var disks = Disks();
            var result = new List<(string, PhysicalDiskDynamicInfo, DiskTransfer)>();
            foreach (var fields in File.ReadAllLines("/proc/diskstats").Select(Fields).Where(fields => disks.Contains(fields[2])))
            {
                // sectors read, ms reading, sectors written, ms writing, ms doing I/O
                var counters = new[] { 5, 6, 9, 10, 12 }.Select(index => Number(fields[index])).ToArray();
                var delta = Delta(key + fields[2], now, counters, out var seconds);
                if (delta == null)
                {
                    continue;
                }

                var milliseconds = seconds * 1000;
                result.Add((fields[2],
                    new PhysicalDiskDynamicInfo { ReadTimePercentage = Math.Round(100 * delta[1] / milliseconds, 2), WriteTimePercentage = Math.Round(100 * delta[3] / milliseconds, 2) },
                    new DiskTransfer { BytesRead = delta[0] * SectorBytes, BytesWritten = delta[2] * SectorBytes, IdlePercentage = Math.Round(Math.Max(0, 100 - 100 * delta[4] / milliseconds), 2) }));
            }

            return result;
        }

        /// <summary>
        /// Each process's processor time since the previous reading; processes started since then
        /// come with the next one.
        /// </summary>
        private IEnumerable<(string, object)> ReadProcesses(DateTimeOffset now)
        {
            var times = new Dictionary<int, double>();
            foreach (var directory in Directory.GetDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(directory), out var processId))
                {
                    continue;
                }

                try
                {
                    var stat = File.ReadAllText(directory + "/stat");
                    // After the command name: state, ppid, ..., utime (12th), stime (13th).
                    var fields = Fields(stat.Substring(stat.LastIndexOf(')') + 1));
                    times[processId] = (Number(fields[11]) + Number(fields[12])) / ClockTicksPerSecond;
                }
                catch (IOException)
                {
                    // The process has ended.
                }
            }

            var previous = _ProcessTimes;
            var seconds = (now - _ProcessTime).TotalSeconds;
            _ProcessTimes = times;
            _ProcessTime = now;
            var set = new ProcessInformationSet();
            set.ProcessInfoList.AddRange(times.Where(process => previous.ContainsKey(process.Key)).Select(process => new ProcessInformation
            {
                ProcessId = (uint)process.Key,
                ProcessorTimeInSeconds = process.Value - previous[process.Key],
                SamplingIntervalInSeconds = seconds,
            }));
            return previous.Count == 0 ? None : One("Processes", set);
        }

        /// <summary>
        /// From "running/all" of /proc/loadavg: the threads running beyond one per processor wait.
        /// </summary>
        private static SystemLoad ReadLoad()
        {
            var threads = Fields(File.ReadAllText("/proc/loadavg"))[3].Split('/');
            return new SystemLoad
            {
                QueueLength = Math.Max(0, int.Parse(threads[0], CultureInfo.InvariantCulture) - Environment.ProcessorCount),
                ThreadCount = int.Parse(threads[1], CultureInfo.InvariantCulture),
            };
        }

        private static string[] Fields(string line)
        {
            return line.Split(new[] { ' ', '\t', ':' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static double Number(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        private static string ReadLine(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// /proc/meminfo in kB.
        /// </summary>
        private static Dictionary<string, double> MemInfo()
        {
            return File.ReadAllLines("/proc/meminfo").Select(Fields).ToDictionary(fields => fields[0], fields => Number(fields[1]));
        }

        private static string OsName()
        {
            var release = File.Exists("/etc/os-release") ? File.ReadAllLines("/etc/os-release").FirstOrDefault(line => line.StartsWith("PRETTY_NAME=")) : null;
            return release?.Substring("PRETTY_NAME=".Length).Trim('"') ?? Environment.OSVersion.ToString();
        }

        /// <summary>
        /// Block devices backed by a device (loop and RAM disks have none).
        /// </summary>
        private static HashSet<string> Disks()
        {
            return new HashSet<string>(Directory.GetDirectories("/sys/block").Where(path => Directory.Exists(path + "/device")).Select(Path.GetFileName));
        }

        private static IEnumerable<string> Batteries()
        {
            return Directory.Exists(PowerSupplies)
                ? Directory.GetDirectories(PowerSupplies).Where(path => ReadLine(path + "/type") == "Battery")
                : Enumerable.Empty<string>();
        }

        private static int? MilliAmpereHours(string path)
        {
            var microAmpereHours = ReadLine(path);
            return microAmpereHours == null ? (int?)null : (int)(Number(microAmpereHours) / 1000);
        }

        /// <summary>
        /// On mains power, or no battery at all.
        /// </summary>
        private static bool OnAc()
        {
            var mains = Directory.Exists(PowerSupplies)
                ? Directory.GetDirectories(PowerSupplies).Where(path => ReadLine(path + "/type") == "Mains").ToList()
                : new List<string>();
            return !Batteries().Any() || mains.Any(path => ReadLine(path + "/online") == "1");
        }

        /// <summary>
        /// The processor package's thermal zone, else the first one about a processor.
        /// </summary>
        private static string CpuThermalZone()
        {
            var zones = Directory.Exists("/sys/class/thermal")
                ? Directory.GetDirectories("/sys/class/thermal", "thermal_zone*").ToList()
                : new List<string>();
            return zones.FirstOrDefault(zone => ReadLine(zone + "/type") == "x86_pkg_temp")
                ?? zones.FirstOrDefault(zone => (ReadLine(zone + "/type") ?? string.Empty).IndexOf("cpu", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static double? CpuTemperature()
        {
            var zone = CpuThermalZone();
            var milliDegrees = zone == null ? null : ReadLine(zone + "/temp");
            return milliDegrees == null ? (double?)null : Number(milliDegrees) / 1000;
        }

        private static int? CpuCriticalTemperature()
        {
            var zone = CpuThermalZone();
            var critical = Directory.GetFiles(zone, "trip_point_*_type").FirstOrDefault(path => ReadLine(path) == "critical");
            return critical == null ? (int?)null : (int)(Number(ReadLine(critical.Replace("_type", "_temp"))) / 1000);
        }
    }
}
