using CollaborationTouchpadDevice;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;

namespace Torritix.Optimizer.Plugin.CollaborationTouchpadPlugin.CollaborationTouchpadAgent
{
    /// <summary>
    /// Drives the collaboration touchpad through its driver. Buttons go to the driver by their
    /// ButtonID value, states by their CTPState value.
    /// </summary>
    public sealed class CTPAgentWrapper : ICTPAgentWrapper
    {
        /// <summary>
        /// A button was pressed; on is the state the press asks for
        /// </summary>
        public delegate void CTPButtonPressCallback(ButtonID button, bool on);

        /// <summary>
        /// The touchpad's state changed
        /// </summary>
        public delegate void CTPStatusChangeCallback(CTPState state);

        public InitResult Initialize()
        {
            switch (CtpDevice.Open())
            {
                case OpenResult.Ok:
                    return InitResult.OK;
                case OpenResult.NoDevice:
                    return InitResult.NO_CTP;
                default:
                    return InitResult.OPEN_CTP_EXCLUSIVE_FAILED;
            }
        }

        public bool UnInitialize() => CtpDevice.Close();

        public void InitializeLogger(string folder) => CtpDevice.SetLogFolder(folder);

        public void UnInitializeLogger() => CtpDevice.SetLogFolder(null);

        public void EnableFeature(bool enable) => CtpDevice.EnableFeature(enable);

        public void EnableSingleButton(ButtonID button, bool enable) => CtpDevice.EnableButton((int)button, enable);

        public void SetClickMode(ClickMode mode, ushort doubleClickInterval) => CtpDevice.SetClickMode((int)mode, doubleClickInterval);

        public void EnableChatBreathing(bool enable) => CtpDevice.EnableChatBreathing(enable);

        public void SetCTPButtonPressCallback(CTPButtonPressCallback callback) => CtpDevice.SetButtonPressCallback((button, on) => callback((ButtonID)button, on));

        public void SetCTPStatusChangeCallback(CTPStatusChangeCallback callback) => CtpDevice.SetStatusChangeCallback(status => callback((CTPState)status));

        public bool Activate(CTPState state) => CtpDevice.Activate((CtpStatus)state);

        public void UpdateCTPState() => CtpDevice.ReportStatus();

        public bool IsDetachable() => CtpDevice.Detachable;

        public bool IsCTPPresent() => CtpDevice.Attached;

        public bool IsSupportBiDirectionSwipe() => CtpDevice.BiDirectionSwipe;

        public bool SetCTPBrightness(LedBrightnessLevel level) => CtpDevice.SetBrightness((int)level);

        public LedBrightnessLevel GetCTPBrightness() => (LedBrightnessLevel)CtpDevice.Brightness;

        public void SetButtonLight(ButtonID button, bool on) => CtpDevice.SetButtonLight((int)button, on);

        public void SetButtonVisible(ButtonID button, bool visible) => CtpDevice.SetButtonVisible((int)button, visible);

        public void SetButtonBreathing(ButtonID button, bool on) => CtpDevice.SetButtonBreathing((int)button, on);
    }
}
