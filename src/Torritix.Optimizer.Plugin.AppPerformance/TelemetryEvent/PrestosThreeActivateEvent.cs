/*
 * Holds one adaptive-optimization activation sample (application name, its CPU percentage and an
 * optional CPU temperature) and converts implicitly to a ComplexEvent for the telemetry framework.
 */
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;

namespace Torritix.Optimizer.Plugin.AppPerformance.TelemetryEvent
{
    /// <summary>
    /// Telemetry event for adaptive optimization activation
    /// </summary>
    internal sealed class PrestosThreeActivateEvent
    {
        public string Tag { get; }
        public string AppName { get; }
        public float AppCPUPercent { get; }
        public int? CPUTemp { get; }

        public PrestosThreeActivateEvent(string appName, float appCPUPercent, int? cpuTemp)
        {
            // The tag is fixed, so every instance reports under the same event name.
            Tag = "AppPerf.AdaptiveOpt-Activation";
            AppName = appName;
            AppCPUPercent = appCPUPercent;
            CPUTemp = cpuTemp;
        }

        public static implicit operator ComplexEvent(PrestosThreeActivateEvent @event)
        {
            // Values are flattened to strings: a null CPUTemp becomes an empty string,
            // AppCPUPercent is formatted with the current culture, and AppName must be non-null
            // because ToString is called on it.
            return new ComplexEvent(
                new EventTag(@event.Tag),
                new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("AppName", @event.AppName.ToString()),
                    new System.Collections.Generic.KeyValuePair<string, string>("AppCPUPercent", @event.AppCPUPercent.ToString()),
                    new System.Collections.Generic.KeyValuePair<string, string>("CPUTemp", @event.CPUTemp.ToString()),
                }
            );
        }
    }
}
