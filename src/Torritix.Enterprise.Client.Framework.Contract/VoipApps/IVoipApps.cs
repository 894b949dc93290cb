using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.VoipApps
{
    /// <summary>
    /// Meeting state and the mute, camera, share and chat buttons of the running VoIP apps.
    /// </summary>
    public interface IVoipApps : IContract
    {
        bool Initialize();

        bool UnInitialize();

        IReadOnlyDictionary<VoipAppProvider, bool> SetButtonOn(ButtonID buttonId, bool buttonOn, bool onlyActiveApp, string TelemetryProvider = "");

        IReadOnlyDictionary<VoipAppProvider, bool> GetButtonOn(ButtonID buttonId, bool onlyActiveApp);

        ToggleButtonState ToggleButton(ButtonID buttonId);

        MeetingState GetMeetingState();

        IReadOnlyDictionary<ButtonID, ButtonState> GetButtonsState();

        bool IsVoipAppsAvailable();

        IReadOnlyDictionary<VoipAppProvider, VoipAppState> GetVoipAppState();

        bool SyncUpVoipAppState();
    }

    /// <summary>
    /// Events the VoIP apps plugin sends; the argument is the matching event args.
    /// </summary>
    public static class VoipAppsEvent
    {
        public static readonly Guid OnMeetingStateChanged = new Guid("8E2D4B61-0C1A-4F7B-A3D9-6B5E2C4F7A01");
        public static readonly Guid OnButtonPressed = new Guid("8E2D4B61-0C1A-4F7B-A3D9-6B5E2C4F7A02");
        public static readonly Guid OnButtonVisibilityChanged = new Guid("8E2D4B61-0C1A-4F7B-A3D9-6B5E2C4F7A03");
        public static readonly Guid OnChatMessageStateChanged = new Guid("8E2D4B61-0C1A-4F7B-A3D9-6B5E2C4F7A04");
    }

    public enum VoipAppProvider
    {
        Teams = 0,
        Zoom,
        Webex,
    }

    public enum ButtonID
    {
        Microphone = 0,
        Camera,
        Share,
        Chat,
    }

    public enum ToggleButtonState
    {
        Fail = 0,
        NewStateOn,
        NewStateOff,
    }

    /// <summary>
    /// The VoIP apps plugin sends the second name of each pair, the touchpad plugin reads the
    /// first: an app without a call (the touchpad's NoApp, no meeting app, while the app is still
    /// InApp), no app running, several calls at once, a call in progress, a call.
    /// </summary>
    public enum MeetingState
    {
        NoApp = 0,
        Idle = NoApp,
        NotReady,
        Exited = NotReady,
        Authenticating,
        Multiple = Authenticating,
        Paired,
        InProgress = Paired,
        InMeeting,
        Started = InMeeting,
    }

    /// <summary>
    /// Running (InApp): the app runs; NotRunning: it does not.
    /// </summary>
    public enum VoipAppState
    {
        InApp = 0,
        Running = InApp,
        CameraInUse,
        CameraTurnedOn,
        Started,
        NotRunning,
    }

    public sealed class ButtonState
    {
        public bool On { get; set; }

        public bool Visible { get; set; }
    }

    public sealed class MeetingStateEventArgs : EventArgs
    {
        public VoipAppProvider Provider { get; }

        public MeetingState State { get; }

        public MeetingStateEventArgs(VoipAppProvider provider, MeetingState state)
        {
            Provider = provider;
            State = state;
        }
    }

    public sealed class ButtonPressEventArgs : EventArgs
    {
        public VoipAppProvider Provider { get; }

        public ButtonID ButtonId { get; }

        public bool On { get; }

        public ButtonPressEventArgs(VoipAppProvider provider, ButtonID buttonId, bool on)
        {
            Provider = provider;
            ButtonId = buttonId;
            On = on;
        }
    }

    public sealed class ButtonVisibiltyEventArgs : EventArgs
    {
        public VoipAppProvider Provider { get; }

        public ButtonID ButtonId { get; }

        public bool Visible { get; }

        public ButtonVisibiltyEventArgs(VoipAppProvider provider, ButtonID buttonId, bool visible)
        {
            Provider = provider;
            ButtonId = buttonId;
            Visible = visible;
        }
    }

    public sealed class ChatMessageEventArgs : EventArgs
    {
        public VoipAppProvider Provider { get; }

        public bool NewChatMessage { get; }

        public ChatMessageEventArgs(VoipAppProvider provider, bool newChatMessage)
        {
            Provider = provider;
            NewChatMessage = newChatMessage;
        }
    }

    public sealed class VoipAppStateEventArgs : EventArgs
    {
        public VoipAppProvider Provider { get; }

        public VoipAppState State { get; }

        public VoipAppStateEventArgs(VoipAppProvider provider, VoipAppState state)
        {
            Provider = provider;
            State = state;
        }
    }
}
