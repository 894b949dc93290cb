using System;
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Optimizer.Plugin.Analytics
{
    /// <summary>
    /// Analytics settings. The nested classes keep the state of the two analyses, stored as
    /// "WorkloadAnalysis.StartTime", "SystemAnalysis.ReportCount" and so on.
    /// </summary>
    internal sealed class Settings : Config<Settings>
    {
        /// <summary>
        /// Analytics state; turning it off stops both analyses.
        /// </summary>
        public static ConfigItem<bool> State
        {
            get { return Get(true, new SettingsMetadata("State of Analytics", new string[] { "True", "False" })); }
        }

        /// <summary>
        /// The running or last workload analysis. StartTime at MinValue means none was started;
        /// EndTime at MaxValue means the run has not ended.
        /// </summary>
        internal sealed class WorkloadAnalysis : Config<WorkloadAnalysis>
        {
            public static ConfigItem<DateTime> StartTime
            {
                get { return Get(DateTime.MinValue, new SettingsMetadata("Start time of the workload analysis", isInternal: true)); }
            }

            public static ConfigItem<DateTime> EndTime
            {
                get { return Get(DateTime.MaxValue, new SettingsMetadata("End time of the workload analysis", isInternal: true)); }
            }

            /// <summary>
            /// Length of the analysis in hours.
            /// </summary>
            public static ConfigItem<uint> Duration
            {
                get { return Get(0U, new SettingsMetadata("Duration of the workload analysis in hours", isInternal: true)); }
            }
        }

        /// <summary>
        /// The running or last system analysis: ReportCount reports, one every ReportFrequency
        /// hours, of which GeneratedReportCount are written and listed in GeneratedSystemReportsJson.
        /// </summary>
        internal sealed class SystemAnalysis : Config<SystemAnalysis>
        {
            public static ConfigItem<DateTime> StartTime
            {
                get { return Get(DateTime.MinValue, new SettingsMetadata("Start time of the system analysis", isInternal: true)); }
            }

            public static ConfigItem<DateTime> EndTime
            {
                get { return Get(DateTime.MaxValue, new SettingsMetadata("End time of the system analysis", isInternal: true)); }
            }

            public static ConfigItem<uint> ReportCount
            {
                get { return Get(0U, new SettingsMetadata("Number of system reports asked for", isInternal: true)); }
            }

            public static ConfigItem<uint> GeneratedReportCount
            {
                get { return Get(0U, new SettingsMetadata("Number of system reports written", isInternal: true)); }
            }

            /// <summary>
            /// Hours between two system reports.
            /// </summary>
            public static ConfigItem<uint> ReportFrequency
            {
                get { return Get(0U, new SettingsMetadata("Hours between system reports", isInternal: true)); }
            }

            public static ConfigItem<string> GeneratedSystemReportsJson
            {
                get { return Get(string.Empty, new SettingsMetadata("Written system reports (JSON)", isInternal: true)); }
            }

            /// <summary>
            /// The <see cref="ReportFilter"/> categories a report covers; all by default.
            /// </summary>
            public static ConfigItem<int> Category
            {
                get { return Get((int)(ReportFilter.Battery | ReportFilter.Thermal | ReportFilter.Fan | ReportFilter.Processor | ReportFilter.Memory | ReportFilter.Network | ReportFilter.Storage), new SettingsMetadata("Categories of the system reports", isInternal: true)); }
            }
        }
    }
}
