// Stands in for the BIOS interface library, which reaches the BIOS (a device) on Windows. It holds
// the BIOS attributes in memory: the host or a test sets them, and the plug-ins read them.
using System;
using System.Collections.Concurrent;

namespace Torritix.Enterprise.Client.Framework.BiosIntf
{
    public enum BiosIntfStatus
    {
        Success = 0,
        SUCCESS = Success,
        AttributeNotFound = 1
    }

    public static class BiosIntfAgent
    {
        private static readonly ConcurrentDictionary<string, string> _Attributes = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The attribute's current value; an attribute this BIOS does not have gives AttributeNotFound.
        /// </summary>
        public static BiosIntfStatus GetAttribute(string name, out string value)
        {
            return _Attributes.TryGetValue(name, out value) ? BiosIntfStatus.Success : BiosIntfStatus.AttributeNotFound;
        }

        /// <summary>
        /// Sets what the BIOS reports for the attribute; null removes it.
        /// </summary>
        public static void SetAttribute(string name, string value)
        {
            if (value == null)
            {
                _Attributes.TryRemove(name, out _);
            }
            else
            {
                _Attributes[name] = value;
            }
        }
    }

    public static class BiosIntfWrapper
    {
        /// <summary>
        /// Whether the BIOS sends its keyboard-light (DKL) events.
        /// </summary>
        public static bool DklEventsEnabled { get; private set; }

        public static void EnableDKLEvents(bool enable)
        {
            DklEventsEnabled = enable;
        }
    }
}
