using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;

namespace Torritix.Optimizer.Plugin.VoipAppsPlugin
{
    /// <summary>
    /// One VoIP application: whether it runs, its meeting and the meeting's buttons. VoipApps
    /// creates every non-public class of this assembly that implements it.
    /// </summary>
    internal interface IVoipApplication : IDisposable
    {
        event EventHandler<MeetingStateEventArgs> MeetingStateChanged;

        event EventHandler<ButtonPressEventArgs> ButtonPressed;

        event EventHandler<ButtonVisibiltyEventArgs> ButtonVisibilityChanged;

        event EventHandler<ChatMessageEventArgs> ChatMessageChanged;

        event EventHandler<VoipAppStateEventArgs> VoipAppStateChanged;

        VoipAppProvider Provider { get; }

        MeetingState MeetingState { get; }

        VoipAppState State { get; }

        /// <summary>
        /// Set while VoipApps takes this application as the active one.
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Starts watching the application; its events follow.
        /// </summary>
        bool Initialize();

        bool UnInitialize();

        /// <summary>
        /// Sets the button in the application's meeting; false without a meeting.
        /// </summary>
        bool SetButtonOn(ButtonID buttonId, bool buttonOn);

        IReadOnlyDictionary<ButtonID, ButtonState> GetButtonsState();

        /// <summary>
        /// Toggles the button in the application's meeting and gives its new state; false without a meeting.
        /// </summary>
        bool ToggleButton(ButtonID buttonId, ref bool isOn);

        /// <summary>
        /// Raises the state of every button and of the chat again, for the listeners to catch up;
        /// false without a meeting.
        /// </summary>
        bool SyncUpState();
    }
}
