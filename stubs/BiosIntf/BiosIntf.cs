// Stands in for the BIOS interface library, which reaches the BIOS (a device) on Windows. It holds
// the BIOS attributes in memory, starting as a system with every feature the plugins check; the
// plugins read them, and the device's side changes them (the lines of the devices folder's Bios
// file, see stubs/DeviceControl, or SetAttribute), each change reported by AttributeChanged.
using System;
using System.Collections.Concurrent;
using System.Linq;
using DeviceControl;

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
        private static readonly object _Sync = new object();

        /// <summary>
        /// The collaboration touchpad and the adaptive optimisation (Prestos3) enabled; camera,
        /// microphone and safe screen privacy present and off, safe screen settable; normal
        /// ambient light. Then the Bios file's lines: "set Name Value", "remove Name".
        /// </summary>
        static BiosIntfAgent()
        {
            foreach (string attribute in new[] { "CollaborationTouchpad=Enabled", "Prestos3=Enabled", "CameraPrivacy=Disabled", "MicrophonePrivacy=Disabled",
                "SafeScreenPrivacy=Disabled", "SafeScreenControl=Enabled", "AmbientLight=Normal" })
            {
                _Attributes[attribute.Split('=')[0]] = attribute.Split('=')[1];
            }

            DeviceFolder.Watch("Bios", (command, arguments) =>
            {
                switch (command)
                {
                    case "set" when arguments.Length > 1:
                        SetAttribute(arguments[0], string.Join(" ", arguments.Skip(1)));
                        break;
                    case "remove" when arguments.Length == 1:
                        SetAttribute(arguments[0], null);
                        break;
                    default:
                        throw DeviceFolder.Unknown(command);
                }
            });
        }

        /// <summary>
        /// An attribute's new value (null: removed), raised after each change.
        /// </summary>
        public static event Action<string, string> AttributeChanged;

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
            lock (_Sync)
            {
                _Attributes.TryGetValue(name, out string old);
                if (old == value)
                {
                    return;
                }

                if (value == null)
                {
                    _Attributes.TryRemove(name, out _);
                }
                else
                {
                    _Attributes[name] = value;
                }
            }

            AttributeChanged?.Invoke(name, value);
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
