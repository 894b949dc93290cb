/*
 * Carries a completed settings change with its name and its old and new values. The internal
 * constructor means only this assembly can create it, and the properties are read-only.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    public class ValueChangedEventArgs : EventArgs
    {
        public Contract.Settings.SettingsName Name { get; }
        public object ValueFrom { get; }
        public object ValueTo { get; }


        internal ValueChangedEventArgs(Contract.Settings.SettingsName name, object valueFrom, object valueTo)
        {
            Name = name;
            ValueFrom = valueFrom;
            ValueTo = valueTo;
        }
    }
}
