using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// The service's logging: Logs\TorritixOptimizer.log in the data folder (Info and up, Debug and
    /// up in debug mode), and the gains records (levels 8000 to 9999) as XML entries in
    /// Gains\[level name].xml, which the Gains plugin reads back.
    /// </summary>
    public static class Log
    {
        private static readonly int GAINS_LEVEL_MIN = 8000;
        private static readonly int GAINS_LEVEL_MAX = 9999;

        public static void Configure(int debugMode)
        {
            var assembly = Assembly.GetEntryAssembly() ?? typeof(Log).Assembly;
            LogManager.ResetConfiguration(assembly);
            var file = new RollingFileAppender
            {
                File = Path.Combine(ApplicationData.LocalFolder, "Logs", "TorritixOptimizer.log"),
                MaxFileCount = 5,
                MaxFileSize = 10 * 1024 * 1024,
                Layout = new PatternLayout(e => string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} - {3}{4}", e.Timestamp, e.Level, e.LoggerName, e.Message, string.IsNullOrEmpty(e.Exception) ? string.Empty : Environment.NewLine + e.Exception)) { IgnoresException = false },
            };
            file.FilterList.Add(new LevelRangeFilter { LogLevelMin = debugMode != 0 ? LogLevel.Debug : LogLevel.Info, LogLevelMax = LogLevel.Fatal });
            LogManager.Configure(assembly, file);
            var repository = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository(assembly);
            log4net.Config.BasicConfigurator.Configure(repository, new GainsAppender(Path.Combine(ApplicationData.LocalFolder, "Gains")));
            // The gains levels lie below Debug; the appenders' filters choose what each writes.
            repository.Root.Level = log4net.Core.Level.All;
        }

        /// <summary>
        /// A gains record is a GainEntry with its Timestamp (the Timestamp value it carries, or the
        /// time it was logged) and one Data element per data dictionary; a cumulative record is a
        /// CumulativeGainsEntry with its CreationTime and one Data element holding its values.
        /// </summary>
        private sealed class GainsAppender : log4net.Appender.AppenderSkeleton
        {
            private readonly string _Folder;

            public GainsAppender(string folder)
            {
                _Folder = folder;
                AddFilter(new log4net.Filter.LevelRangeFilter { LevelMin = new log4net.Core.Level(GAINS_LEVEL_MIN, "GainsMin"), LevelMax = new log4net.Core.Level(GAINS_LEVEL_MAX, "GainsMax"), AcceptOnMatch = true });
                AddFilter(new log4net.Filter.DenyAllFilter());
            }

            protected override void Append(log4net.Core.LoggingEvent loggingEvent)
            {
                var properties = loggingEvent.Properties.GetKeys().Where(key => !key.StartsWith("log4net:", StringComparison.Ordinal)).OrderBy(key => key, StringComparer.Ordinal).ToDictionary(key => key, key => loggingEvent.Properties[key]);
                XElement entry;
                if (properties.Keys.All(key => key.StartsWith("Data", StringComparison.Ordinal)))
                {
                    var timestamp = properties.Values.OfType<IDictionary<string, object>>().Select(data => data.TryGetValue("Timestamp", out var value) ? value : null).FirstOrDefault(value => value != null);
                    entry = new XElement("GainEntry", new XElement("Timestamp", Text(timestamp ?? loggingEvent.TimeStamp)), properties.Values.Select(data => Element("Data", data)));
                }
                else
                {
                    entry = new XElement("CumulativeGainsEntry", new XElement("CreationTime", Text(loggingEvent.TimeStamp)), Element("Data", properties));
                }

                var path = Path.Combine(_Folder, loggingEvent.Level.Name + ".xml");
                lock (this)
                {
                    Directory.CreateDirectory(_Folder);
                    var document = File.Exists(path) && new FileInfo(path).Length > 2 ? XDocument.Load(path) : new XDocument(new XElement(loggingEvent.Level.Name));
                    document.Root.Add(entry);
                    document.Save(path);
                }
            }

            /// <summary>
            /// Named values become child elements, in their order; any other value becomes text.
            /// </summary>
            private static XElement Element(string name, object value)
            {
                return value is IEnumerable<KeyValuePair<string, object>> children
                    ? new XElement(name, children.Select(child => Element(child.Key, child.Value)))
                    : new XElement(name, Text(value));
            }

            private static string Text(object value)
            {
                return value is DateTime time ? time.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
