/*
 * Presents a library scheduler-expiry notification to plugins. The ScheduledEvent getter builds a
 * new wrapper on each read, so two reads return different objects over the same event.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    public sealed class PluginSchedulerEventArgs : EventArgs
    {
        private readonly Obviria.Scheduler.SchedulerEventArgs _Args;


        public IPluginScheduledEvent ScheduledEvent => new PluginScheduledEvent(_Args.ScheduledEvent);


        public DateTime ScheduledFor => _Args.ScheduledFor;


        internal PluginSchedulerEventArgs(Obviria.Scheduler.SchedulerEventArgs args)
        {
            _Args = args;
        }
    }
}
