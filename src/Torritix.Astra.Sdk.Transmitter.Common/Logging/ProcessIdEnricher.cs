/*
 * Adds the current process id to every Serilog event as ProcessId. The property is created on the
 * first event and reused after that, and AddPropertyIfAbsent leaves an event's existing ProcessId
 * as it is.
 */
using System.Diagnostics;
using Serilog.Core;
using Serilog.Events;

namespace Torritix.Astra.Sdk.Transmitter.Common.Logging
{
    public class ProcessIdEnricher : ILogEventEnricher
    {
        private LogEventProperty _cachedProperty;
        public const string ProcessIdPropertyName = "ProcessId";

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            _cachedProperty = _cachedProperty ?? propertyFactory.CreateProperty(ProcessIdPropertyName, GetProcessId(), false);
            logEvent.AddPropertyIfAbsent(_cachedProperty);
        }
        private static int GetProcessId()
        {
            using (Process currentProcess = Process.GetCurrentProcess())
            {
                return currentProcess.Id;
            }
        }
    }
}
