// Stands in for the collaboration touchpad's driver (a device, not here), which the touchpad plugin
// (014) opens and drives on Windows. It keeps what the plugin sets (the feature and button switches,
// each button's light, visibility and breathing, the brightness, the click mode, the activation
// status) and raises the driver's button-press and status callbacks. Attached, Detachable,
// BiDirectionSwipe, Press and Activate play the device's side, also from outside the process: the
// lines of the devices folder's CollaborationTouchpad file (see stubs/DeviceControl), "press
// <Microphone|Camera|Share|Chat>" and "status <CtpStatus>".
using System;
using DeviceControl;

namespace CollaborationTouchpadDevice
{
    public enum OpenResult
    {
        Ok,
        NoDevice,
        ExclusiveOpenFailed
    }

    /// <summary>
    /// Activated for a call or temporarily; deactivated with the reason.
    /// </summary>
    public enum CtpStatus
    {
        Activated,
        ActivatedTemporary,
        DeactivatedNoActiveMeeting,
        DeactivatedSwipeOffTemporarily,
        DeactivatedTabletModeOffTemporarily,
        DeactivatedSystemSuspend
    }

    /// <summary>
    /// The touchpad. Buttons are numbered 0 to 3: microphone, camera, share, chat.
    /// </summary>
    public static class CtpDevice
    {
        private const int ButtonCount = 4;
        private static readonly object _Sync = new object();
        private static readonly bool[] _Enabled = new bool[ButtonCount];
        private static readonly bool[] _Light = new bool[ButtonCount];
        private static readonly bool[] _Visible = new bool[ButtonCount];
        private static readonly bool[] _Breathing = new bool[ButtonCount];
        private static Action<int, bool> _ButtonPressCallback;
        private static Action<CtpStatus> _StatusChangeCallback;
        private static readonly string[] _ButtonNames = { "microphone", "camera", "share", "chat" };

        static CtpDevice()
        {
            DeviceFolder.Watch("CollaborationTouchpad", (command, arguments) =>
            {
                switch (command)
                {
                    case "press" when arguments.Length == 1:
                        int button = Array.IndexOf(_ButtonNames, arguments[0].ToLowerInvariant());
                        if (!Press(button >= 0 ? button : int.Parse(arguments[0])))
                        {
                            throw new InvalidOperationException("not reported: the touchpad is not activated or the button not enabled");
                        }
                        break;
                    case "status" when arguments.Length == 1:
                        if (!Activate((CtpStatus)Enum.Parse(typeof(CtpStatus), arguments[0], true)))
                        {
                            throw new InvalidOperationException("the touchpad is not open");
                        }
                        break;
                    default:
                        throw DeviceFolder.Unknown(command);
                }
            });
        }

        /// <summary>Whether a touchpad is attached.</summary>
        public static bool Attached { get; set; } = true;

        public static bool Detachable { get; set; }

        public static bool BiDirectionSwipe { get; set; } = true;

        /// <summary>Whether a caller holds the device; it is opened exclusively.</summary>
        public static bool Opened { get; private set; }

        public static string LogFolder { get; private set; }

        public static bool FeatureEnabled { get; private set; }

        public static bool ChatBreathing { get; private set; }

        /// <summary>0 single click, 1 double click within DoubleClickInterval milliseconds.</summary>
        public static int ClickMode { get; private set; }

        public static ushort DoubleClickInterval { get; private set; }

        /// <summary>LED brightness, 1 (dark room) to 4 (bright).</summary>
        public static int Brightness { get; private set; } = 3;

        public static CtpStatus Status { get; private set; } = CtpStatus.DeactivatedNoActiveMeeting;

        public static bool IsButtonEnabled(int button) => _Enabled[button];

        public static bool IsButtonLit(int button) => _Light[button];

        public static bool IsButtonVisible(int button) => _Visible[button];

        public static bool IsButtonBreathing(int button) => _Breathing[button];

        public static void SetLogFolder(string folder)
        {
            LogFolder = folder;
        }

        public static OpenResult Open()
        {
            lock (_Sync)
            {
                if (!Attached)
                {
                    return OpenResult.NoDevice;
                }

                if (Opened)
                {
                    return OpenResult.ExclusiveOpenFailed;
                }

                // The device keeps nothing of an earlier opening: the caller sets it up again.
                FeatureEnabled = false;
                ChatBreathing = false;
                ClickMode = 0;
                DoubleClickInterval = 0;
                Brightness = 3;
                Status = CtpStatus.DeactivatedNoActiveMeeting;
                foreach (var buttons in new[] { _Enabled, _Light, _Visible, _Breathing })
                {
                    Array.Clear(buttons, 0, ButtonCount);
                }

                Opened = true;
                return OpenResult.Ok;
            }
        }

        /// <summary>Releases the device and its callbacks; false when it was not open.</summary>
        public static bool Close()
        {
            lock (_Sync)
            {
                bool wasOpened = Opened;
                Opened = false;
                _ButtonPressCallback = null;
                _StatusChangeCallback = null;
                return wasOpened;
            }
        }

        public static void EnableFeature(bool enable) => Set(() => FeatureEnabled = enable);

        public static void EnableButton(int button, bool enable) => Set(() => _Enabled[button] = enable);

        public static void EnableChatBreathing(bool enable) => Set(() => ChatBreathing = enable);

        public static void SetClickMode(int mode, ushort doubleClickInterval) => Set(() => { ClickMode = mode; DoubleClickInterval = doubleClickInterval; });

        public static bool SetButtonLight(int button, bool on) => Set(() => _Light[button] = on);

        public static bool SetButtonVisible(int button, bool visible) => Set(() => _Visible[button] = visible);

        public static bool SetButtonBreathing(int button, bool on) => Set(() => _Breathing[button] = on);

        public static bool SetBrightness(int level) => level >= 1 && level <= 4 && Set(() => Brightness = level);

        public static void SetButtonPressCallback(Action<int, bool> callback) => Set(() => _ButtonPressCallback = callback);

        public static void SetStatusChangeCallback(Action<CtpStatus> callback) => Set(() => _StatusChangeCallback = callback);

        /// <summary>Takes the status and reports it through the status callback.</summary>
        public static bool Activate(CtpStatus status)
        {
            if (!Set(() => Status = status))
            {
                return false;
            }

            ReportStatus();
            return true;
        }

        /// <summary>Reports the current status through the status callback.</summary>
        public static void ReportStatus()
        {
            Action<CtpStatus> callback;
            CtpStatus status;
            lock (_Sync)
            {
                callback = Opened ? _StatusChangeCallback : null;
                status = Status;
            }

            callback?.Invoke(status);
        }

        /// <summary>
        /// The user presses a button (taps once or twice, as the click mode asks): an activated
        /// touchpad reports the button with the light state the press asks for, the opposite of its
        /// light. False when the press is not reported.
        /// </summary>
        public static bool Press(int button)
        {
            Action<int, bool> callback;
            bool on;
            lock (_Sync)
            {
                callback = _ButtonPressCallback;
                on = !_Light[button];
                if (!Opened || callback == null || !FeatureEnabled || !_Enabled[button]
                    || (Status != CtpStatus.Activated && Status != CtpStatus.ActivatedTemporary))
                {
                    return false;
                }
            }

            callback(button, on);
            return true;
        }

        /// <summary>What the driver sets takes effect only on an open device.</summary>
        private static bool Set(Action set)
        {
            lock (_Sync)
            {
                if (!Opened)
                {
                    return false;
                }

                set();
                return true;
            }
        }
    }
}
