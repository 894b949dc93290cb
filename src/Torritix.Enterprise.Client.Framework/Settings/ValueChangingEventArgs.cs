/*
 * Carries a pending settings change with its name and its old and new values. Deriving from
 * CancelEventArgs gives handlers the Cancel flag to ask for the change to be stopped.
 */
using System.ComponentModel;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    public class ValueChangingEventArgs : CancelEventArgs
    {
        public Contract.Settings.SettingsName Name { get; }
        public object ValueFrom { get; }
        public object ValueTo { get; }


        internal ValueChangingEventArgs(Contract.Settings.SettingsName name, object valueFrom, object valueTo)
        {
            Name = name;
            ValueFrom = valueFrom;
            ValueTo = valueTo;
        }
    }
}
