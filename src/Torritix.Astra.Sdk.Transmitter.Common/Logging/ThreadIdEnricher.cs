/*
 * Tags each log event with the managed thread id as ThreadId, zero-padded to four digits (7
 * becomes "0007"), unless one is present.
 */
using System.Threading;
using Serilog.Core;
using Serilog.Events;

namespace Torritix.Astra.Sdk.Transmitter.Common.Logging
{
    internal class ThreadIdEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("ThreadId", Thread.CurrentThread.ManagedThreadId.ToString("D4"))
            );
        }
    }
}
