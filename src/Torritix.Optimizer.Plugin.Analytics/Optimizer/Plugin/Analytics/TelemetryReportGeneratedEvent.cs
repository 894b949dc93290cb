/*
 * Packs one analytics report telemetry record (type, duration, count and action) under a fixed
 * tag. An implicit conversion to ComplexEvent lets an instance be passed wherever the telemetry
 * API expects a ComplexEvent.
 */
namespace Torritix.Optimizer.Plugin.Analytics
{
    using System.Collections.Generic;
    using Torritix.Enterprise.Client.Framework.Contract.Telemetry;

    internal sealed class TelemetryReportGeneratedEvent
    {
        public string Tag { get; }

        public string Type { get; }

        public uint Duration { get; }

        public uint Count { get; }

        public string Action { get; }

        public TelemetryReportGeneratedEvent(string type, uint duration, uint count, string action)
        {
            // The tag is the same for every instance and is not a constructor parameter.
            this.Tag = "DO-UserAnalytics";
            this.Type = type;
            this.Duration = duration;
            this.Count = count;
            this.Action = action;
        }

        public static implicit operator ComplexEvent(TelemetryReportGeneratedEvent @event)
        {
            // Numbers become strings with ToString, so a Duration of 120 is sent as "120". Type
            // and Action are passed through unchanged.
            return new ComplexEvent(
                new EventTag(@event.Tag),
                new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("AnalyticsReportType", @event.Type),
                    new KeyValuePair<string, string>("AnalyticsReportDuration", @event.Duration.ToString()),
                    new KeyValuePair<string, string>("AnalyticsReportCount", @event.Count.ToString()),
                    new KeyValuePair<string, string>("AnalyticsReportAction", @event.Action),
                });
        }
    }
}
