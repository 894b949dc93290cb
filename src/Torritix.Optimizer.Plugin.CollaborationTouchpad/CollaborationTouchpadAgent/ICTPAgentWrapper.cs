using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;

namespace Torritix.Optimizer.Plugin.CollaborationTouchpadPlugin.CollaborationTouchpadAgent
{
    /// <summary>
    /// Result of opening the touchpad
    /// </summary>
    public enum InitResult
    {
        OK,
        NO_CTP,
        OPEN_CTP_EXCLUSIVE_FAILED
    }

    /// <summary>
    /// How a button press is recognized
    /// </summary>
    public enum ClickMode
    {
        SINGLE_CLICK,
        DOUBLE_CLICK
    }

    /// <summary>
    /// State of the touchpad, as requested by Activate and reported by the status callback
    /// </summary>
    public enum CTPState
    {
        ACTIVATED,
        ACTIVATED_TEMPORARY,
        DEACTIVATED_NO_ACTIVE_MEETING,
        DEACTIVATED_SWIPE_OFF_TEMPORARILY,
        DEACTIVATED_TABLETMODE_OFF_TEMPORARILY,
        DEACTIVATED_SYSTEM_SUSPEND
    }

    /// <summary>
    /// Wrapper of the collaboration touchpad driver
    /// </summary>
    public interface ICTPAgentWrapper
    {
        /// <summary>
        /// Opens the touchpad
        /// </summary>
        InitResult Initialize();

        /// <summary>
        /// Releases the touchpad and its callbacks
        /// </summary>
        bool UnInitialize();

        /// <summary>
        /// Lets the driver log into the folder
        /// </summary>
        void InitializeLogger(string folder);

        void UnInitializeLogger();

        /// <summary>
        /// Turns the collaboration feature of the touchpad on or off
        /// </summary>
        void EnableFeature(bool enable);

        void EnableSingleButton(ButtonID button, bool enable);

        void SetClickMode(ClickMode mode, ushort doubleClickInterval);

        void EnableChatBreathing(bool enable);

        void SetCTPButtonPressCallback(CTPAgentWrapper.CTPButtonPressCallback callback);

        void SetCTPStatusChangeCallback(CTPAgentWrapper.CTPStatusChangeCallback callback);

        /// <summary>
        /// Requests the state; the status callback reports it
        /// </summary>
        bool Activate(CTPState state);

        /// <summary>
        /// Has the status callback report the current state
        /// </summary>
        void UpdateCTPState();

        bool IsDetachable();

        bool IsCTPPresent();

        bool IsSupportBiDirectionSwipe();

        bool SetCTPBrightness(LedBrightnessLevel level);

        LedBrightnessLevel GetCTPBrightness();

        void SetButtonLight(ButtonID button, bool on);

        void SetButtonVisible(ButtonID button, bool visible);

        void SetButtonBreathing(ButtonID button, bool on);
    }
}
