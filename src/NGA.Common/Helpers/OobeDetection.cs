using System;
using System.IO;
using System.Linq;
using System.Threading;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Common;

namespace NGA.Common.Helpers
{
    /// <summary>
    /// The quiet period after the first setup of the machine (OOBE): the seven days after the setup
    /// wrote its files in the OOBE folder (their last write time). A machine without these files
    /// was not set up by OOBE and has no quiet period.
    /// </summary>
    public sealed class OobeDetection : IOobeDetection
    {
        public static readonly TimeSpan QuietPeriod = TimeSpan.FromDays(7);

        private readonly DateTime _quietPeriodEndUtc;

        /// <summary>Raises <see cref="QuietPeriodCompleted"/>; kept here so that it is not collected.</summary>
        private readonly Timer _timer;

        public OobeDetection(ILog log)
        {
            DateTime[] written = TelemetryFileTracker.FileNames.Select(name => Path.Combine(TelemetryFileTracker.DefaultFolder, name))
                .Where(File.Exists).Select(File.GetLastWriteTimeUtc).ToArray();
            _quietPeriodEndUtc = written.Length == 0 ? DateTime.MinValue : written.Max() + QuietPeriod;
            if (!IsQuietPeriodComplete())
            {
                log.Info($"{nameof(OobeDetection)}: the OOBE quiet period ends at {_quietPeriodEndUtc:u}");
                _timer = new Timer(state => QuietPeriodCompleted?.Invoke(this, EventArgs.Empty), null, _quietPeriodEndUtc - DateTime.UtcNow, Timeout.InfiniteTimeSpan);
            }
        }

        public event EventHandler QuietPeriodCompleted;

        public bool IsQuietPeriodComplete() => DateTime.UtcNow >= _quietPeriodEndUtc;
    }
}
