/*
 * Exposes a scheduler data-change notification to plugins by holding the library's event args and
 * translating its change source to the plugin enum on each read.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    public sealed class PluginDataChangedEventArgs : EventArgs
    {
        private readonly Obviria.Scheduler.DataChangedEventArgs _Args;


        public PluginChangeSource ChangeSource => _Args.ChangeSource.Translate();


        internal PluginDataChangedEventArgs(Obviria.Scheduler.DataChangedEventArgs args)
        {
            _Args = args;
        }
    }
}
