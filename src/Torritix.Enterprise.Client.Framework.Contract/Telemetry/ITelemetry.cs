using System;

namespace Torritix.Enterprise.Client.Framework.Contract.Telemetry
{
    /// <summary>
    /// Sends telemetry events and log files to the telemetry service.
    /// </summary>
    public interface ITelemetry : IContract
    {
        bool Send(Event @event);

        bool SendOneTimePingEvent();

        bool SendHeartbeatEvent();
    }

    /// <summary>
    /// Events the telemetry plugin sends to the other plugins.
    /// </summary>
    public static class TelemetryEvent
    {
        public static readonly Guid OnEnable = new Guid("3B1E6C52-5E3A-4C59-9C1F-6E0C1B7A2D01");
        public static readonly Guid OnDisable = new Guid("3B1E6C52-5E3A-4C59-9C1F-6E0C1B7A2D02");
    }
}
