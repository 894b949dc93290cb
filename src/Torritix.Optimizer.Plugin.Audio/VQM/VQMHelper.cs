/*
 * Shows and removes voice-quality-monitoring overlay dialogs in response to overlay-style
 * callbacks from the service. The last shown style is kept so that removal targets that dialog's
 * friendly name. Button actions from the option overlay become notifying-state changes on the
 * service. When a call ends, any overlay is cleared and the UI is told the current monitoring
 * setting.
 */
using System.Collections.Generic;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Optimizer.Plugin.Audio.DOUINotififer;
using Torritix.Optimizer.Plugin.Audio.Manager;
using TorritixOptimizerCommon;

namespace Torritix.Optimizer.Plugin.Audio.VQM
{
    public class VQMHelper
    {
        private ExternalService _ExternalService;
        private ILog _Logger;
        private IDOUINotifier _DOUINotifier;

        /// <summary>
        /// The cast of -1 marks that no overlay is being tracked; RemoveVQMOverlayDialog acts only
        /// when the stored style is a key of the friendly-name map.
        /// </summary>
        private DO_VoiceQualityMonitor_OverlayStyle _lastVQMOverlayStyle = (DO_VoiceQualityMonitor_OverlayStyle)(-1);

        /// <summary>
        /// Friendly names identify dialogs for removal; the Option name is the one
        /// Audio.OnUserAction compares against when routing button presses.
        /// </summary>
        private readonly IReadOnlyDictionary<DO_VoiceQualityMonitor_OverlayStyle, string> VQMOverlayFriendlyNameDictionary = new Dictionary<DO_VoiceQualityMonitor_OverlayStyle, string>()
                    {
                        {DO_VoiceQualityMonitor_OverlayStyle.Default,"VoiceQualityMonitoring" },
                        {DO_VoiceQualityMonitor_OverlayStyle.Option,"VoiceQualityMonitoringOption" },
                        {DO_VoiceQualityMonitor_OverlayStyle.Confirmation,"VoiceQualityMonitoringConfirm"}
                    };

        /// <summary>
        /// Localization keys used as dialog titles; a style must appear in both maps to be shown.
        /// </summary>
        private readonly IReadOnlyDictionary<DO_VoiceQualityMonitor_OverlayStyle, string> VQMOverlayDescriptionDictionary = new Dictionary<DO_VoiceQualityMonitor_OverlayStyle, string>()
                    {
                        {DO_VoiceQualityMonitor_OverlayStyle.Default,"Overlay_Audio_VoiceQualityMonitoring_Title" },
                        {DO_VoiceQualityMonitor_OverlayStyle.Option,"Overlay_Audio_VoiceQualityMonitoring_Option_Title" },
                        {DO_VoiceQualityMonitor_OverlayStyle.Confirmation,"Overlay_Audio_VoiceQualityMonitoring_Confirm_Title"}
                    };

        public VQMHelper(IExternalService externalService, ILog logger, IDOUINotifier doUINotifier)
        {
            // The interface argument is cast to the concrete class, so any other IExternalService
            // implementation throws InvalidCastException here.
            _ExternalService = (ExternalService)externalService;
            _Logger = logger;
            _DOUINotifier = doUINotifier;
        }

        public void OnVQMOverlayStyleNotification(object value)
        {
            DO_VoiceQualityMonitor_OverlayStyle VQMvalue;

            // None removes the current overlay; any other parsed style is shown; values that fail
            // to parse are ignored without logging.
            if (System.Enum.TryParse(value.ToString(), out VQMvalue))
            {
                _Logger.Info("OnVQMOverlayStyleNotification " + VQMvalue.ToString());
                if (VQMvalue.Equals(DO_VoiceQualityMonitor_OverlayStyle.None))
                {
                    RemoveVQMOverlayDialog();
                    return;
                }
                PopUpVQMOverlayDialog(VQMvalue);
            }
        }

        /// <summary>
        /// Returns true whenever an overlay was tracked, even if the toast removal failed, and
        /// resets the tracked style in either case.
        /// </summary>
        public bool RemoveVQMOverlayDialog()
        {
            if (VQMOverlayFriendlyNameDictionary.ContainsKey(_lastVQMOverlayStyle))
            {
                string friendlyName = VQMOverlayFriendlyNameDictionary[_lastVQMOverlayStyle];
                // A null notifier or router makes the left side null, which does not equal
                // Success, so it is logged as a failed removal.
                if (_DOUINotifier?.DOCommandRouter?.Get<IToast>().RemoveOverlayDialogByFriendlyName(friendlyName) != ToastAddRemoveResult.Success)
                {
                    _Logger.Error("Failed to remove VQM OSD with friendly name " + friendlyName);
                }
                _lastVQMOverlayStyle = (DO_VoiceQualityMonitor_OverlayStyle)(-1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the option overlay gets Close and Yes buttons and an Escape key, whose actions come
        /// back through OnUserActionForVQMOSD. The style is recorded even when adding the toast
        /// fails, so a later removal still tries that name.
        /// </summary>
        private bool PopUpVQMOverlayDialog(DO_VoiceQualityMonitor_OverlayStyle overlayStyle)
        {
            if (VQMOverlayFriendlyNameDictionary.ContainsKey(overlayStyle)
                && VQMOverlayDescriptionDictionary.ContainsKey(overlayStyle))
            {
                string friendlyName = VQMOverlayFriendlyNameDictionary[overlayStyle];
                string description = VQMOverlayDescriptionDictionary[overlayStyle];
                GenericDialogTemplate dialogTemplate = new GenericDialogTemplate(friendlyName, "IAudio", string.Empty, description);
                if (friendlyName.Equals("VoiceQualityMonitoringOption"))
                {
                    dialogTemplate.AddButton("Overlay_Close_Button", "Close", ToastButtonType.Block);
                    dialogTemplate.AddButton("Overlay_Yes_Button", "Yes", ToastButtonType.Block);
                    dialogTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Escape);
                }
                if (_DOUINotifier?.DOCommandRouter?.Get<IToast>().Add(dialogTemplate.ToToast()) != ToastAddRemoveResult.Success)
                {
                    _Logger.Error("Failed to pop up VQM OSD " + friendlyName);
                }
                _lastVQMOverlayStyle = overlayStyle;

                // Shown a Confirmation while monitoring reads false, the UI is notified; a null
                // service gives null, which is not false, so nothing is sent.
                if (overlayStyle.Equals(DO_VoiceQualityMonitor_OverlayStyle.Confirmation) && false == _ExternalService?.GetSettingValue<bool>(DOAPIValueType.VoiceQualityMonitoring.ToString()))
                {
                    _DOUINotifier?.NotifyDOUI("IAudio.VoiceQualityMonitoring", true, false);
                }
                return true;
            }

            _Logger.Error(string.Format("Unsupported overlay style {0}", overlayStyle));
            return false;
        }

        /// <summary>
        /// "Close" postpones future prompts and "Yes" disables them; other actions are only logged.
        /// </summary>
        public void OnUserActionForVQMOSD(ActionInfo actionInfo)
        {
            _Logger.Info("VoiceQualityMonitoringOption User Action " + actionInfo.Action);

            if (actionInfo.Action == "Close")
            {
                _ExternalService.SetVoiceQualityMonitorNotifyingState(DO_VoiceQualityMonitor_NotifyingState.Postpone);
            }
            else if (actionInfo.Action == "Yes")
            {
                _ExternalService.SetVoiceQualityMonitorNotifyingState(DO_VoiceQualityMonitor_NotifyingState.Disable);
            }
            else
            {
                _Logger.Info("VoiceQualityMonitoringOption User Action [" + actionInfo.Action + "] is not defined");
            }
        }

        public void HandleVQMOnVoipCallSessionEnded()
        {
            _Logger.Info("HandleVQMOnVoipCallSessionEnded");
            // Runs only on an initialized service whose MAVersion is at least MA12Version;
            // otherwise a call end leaves the overlay untouched.
            if (true == _ExternalService?.IsInitialized && _ExternalService.MAVersion >= _ExternalService.MA12Version)
            {
                RemoveVQMOverlayDialog();

                bool isVoiceQualityMonitoringEnabled = _ExternalService.GetSettingValue<bool>(DOAPIValueType.VoiceQualityMonitoring.ToString());

                _DOUINotifier?.NotifyDOUI("IAudio.VoiceQualityMonitoring", false, isVoiceQualityMonitoringEnabled);
            }
        }
    }
}
