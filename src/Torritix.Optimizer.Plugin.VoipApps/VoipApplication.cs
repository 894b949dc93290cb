using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;

namespace Torritix.Optimizer.Plugin.VoipAppsPlugin
{
    /// <summary>
    /// A VoIP application watched through its processes: it runs while one of its processes runs,
    /// and it has a meeting while one of its meeting processes runs as well. The buttons are those
    /// of the meeting: they show when it starts, and SetButtonOn/ToggleButton change them.
    /// The applications derive from this class and implement IVoipApplication themselves, so that
    /// VoipApps creates them and not this class.
    /// </summary>
    internal abstract class VoipApplication : IDisposable
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);
        private readonly object _Lock = new object();
        private readonly object _PollLock = new object();
        private readonly string[] _ProcessNames;
        private readonly string[] _MeetingProcessNames;
        private readonly Dictionary<ButtonID, ButtonState> _Buttons;
        private Timer _Timer;

        protected VoipApplication(VoipAppProvider provider, string[] processNames, string[] meetingProcessNames)
        {
            Provider = provider;
            _ProcessNames = processNames;
            _MeetingProcessNames = meetingProcessNames;
            _Buttons = Enum.GetValues(typeof(ButtonID)).Cast<ButtonID>().ToDictionary(button => button, button => new ButtonState());
        }

        public event EventHandler<MeetingStateEventArgs> MeetingStateChanged;

        public event EventHandler<ButtonPressEventArgs> ButtonPressed;

        public event EventHandler<ButtonVisibiltyEventArgs> ButtonVisibilityChanged;

        public event EventHandler<ChatMessageEventArgs> ChatMessageChanged;

        public event EventHandler<VoipAppStateEventArgs> VoipAppStateChanged;

        public VoipAppProvider Provider { get; }

        public MeetingState MeetingState { get; private set; } = MeetingState.Exited;

        public VoipAppState State { get; private set; } = VoipAppState.NotRunning;

        public bool IsActive { get; set; }

        private bool InMeeting => MeetingState != MeetingState.Exited && MeetingState != MeetingState.Idle;

        public bool Initialize()
        {
            lock (_Lock)
            {
                if (_Timer == null)
                {
                    _Timer = new Timer(_ => Poll(), null, TimeSpan.Zero, PollInterval);
                }
            }

            return true;
        }

        public bool UnInitialize()
        {
            lock (_Lock)
            {
                _Timer?.Dispose();
                _Timer = null;
            }

            return true;
        }

        public bool SetButtonOn(ButtonID buttonId, bool buttonOn)
        {
            lock (_Lock)
            {
                if (!InMeeting)
                {
                    return false;
                }

                _Buttons[buttonId].On = buttonOn;
            }

            ButtonPressed?.Invoke(this, new ButtonPressEventArgs(Provider, buttonId, buttonOn));
            return true;
        }

        public IReadOnlyDictionary<ButtonID, ButtonState> GetButtonsState()
        {
            lock (_Lock)
            {
                return _Buttons.ToDictionary(entry => entry.Key, entry => new ButtonState { On = entry.Value.On, Visible = entry.Value.Visible });
            }
        }

        public bool ToggleButton(ButtonID buttonId, ref bool isOn)
        {
            lock (_Lock)
            {
                if (!InMeeting)
                {
                    return false;
                }

                isOn = !_Buttons[buttonId].On;
                _Buttons[buttonId].On = isOn;
            }

            ButtonPressed?.Invoke(this, new ButtonPressEventArgs(Provider, buttonId, isOn));
            return true;
        }

        public bool SyncUpState()
        {
            var buttons = GetButtonsState();
            if (!InMeeting)
            {
                return false;
            }

            foreach (var button in buttons)
            {
                ButtonVisibilityChanged?.Invoke(this, new ButtonVisibiltyEventArgs(Provider, button.Key, button.Value.Visible));
                ButtonPressed?.Invoke(this, new ButtonPressEventArgs(Provider, button.Key, button.Value.On));
            }

            // Unread chat messages do not show outside the application.
            ChatMessageChanged?.Invoke(this, new ChatMessageEventArgs(Provider, false));
            return true;
        }

        public void Dispose()
        {
            UnInitialize();
        }

        /// <summary>
        /// Reads the processes and raises what changed; a meeting that starts or ends resets the buttons.
        /// </summary>
        private void Poll()
        {
            if (!Monitor.TryEnter(_PollLock))
            {
                return;
            }

            try
            {
                bool running = _ProcessNames.Any(IsRunning);
                VoipAppState state = running ? VoipAppState.Running : VoipAppState.NotRunning;
                MeetingState meetingState = !running ? MeetingState.Exited
                    : _MeetingProcessNames.Any(IsRunning) ? MeetingState.Started : MeetingState.Idle;
                bool stateChanged;
                bool meetingStateChanged;
                lock (_Lock)
                {
                    if (_Timer == null)
                    {
                        return;
                    }

                    stateChanged = State != state;
                    meetingStateChanged = MeetingState != meetingState;
                    if (meetingStateChanged && (meetingState == MeetingState.Started || MeetingState == MeetingState.Started))
                    {
                        foreach (var button in _Buttons.Values)
                        {
                            button.On = false;
                            button.Visible = meetingState == MeetingState.Started;
                        }
                    }

                    State = state;
                    MeetingState = meetingState;
                }

                if (stateChanged)
                {
                    VoipAppStateChanged?.Invoke(this, new VoipAppStateEventArgs(Provider, state));
                }

                if (meetingStateChanged)
                {
                    MeetingStateChanged?.Invoke(this, new MeetingStateEventArgs(Provider, meetingState));
                }
            }
            finally
            {
                Monitor.Exit(_PollLock);
            }
        }

        private static bool IsRunning(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                process.Dispose();
            }

            return processes.Length > 0;
        }
    }
}
