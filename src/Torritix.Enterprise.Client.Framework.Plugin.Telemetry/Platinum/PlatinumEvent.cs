using Torritix.Enterprise.Client.Framework.Contract.Telemetry;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum
{
    /// <summary>
    /// An event on its way to the thread pool.
    /// </summary>
    internal class PlatinumEvent
    {
        public PlatinumEvent(Event @event)
        {
            Event = @event;
        }

        public Event Event { get; }
    }
}
