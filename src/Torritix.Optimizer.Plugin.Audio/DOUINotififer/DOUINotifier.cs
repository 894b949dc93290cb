/*
 * Connects the audio plugin to the host's announcement and toast services, which it obtains from
 * the plugin command router. NotifyDOUI wraps one changed audio setting, with its old and new
 * values, in a SettingsChangedMessage keyed to IAudio and sends it through the client annunciator.
 * Each OSD method builds a GenericDialogTemplate, turns it into a toast and adds it through the
 * toast service, then logs and returns whether the add succeeded. The router and logger come in
 * through the constructor and are the only state.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Audio;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using System.Collections.Generic;

namespace Torritix.Optimizer.Plugin.Audio.DOUINotififer
{
    public interface IDOUINotifier
    {
        IPluginCommandRouter DOCommandRouter { get; }
        void NotifyDOUI(string settingsName, object previousValue, object currentValue);
        bool SendRecordingSessionActivateNotifcationOSD();
        bool SendRecordingSessionWithSoloModeActivateNotifcationOSD();
        bool SendRecordingSessionWithoutSoloModeActivateNotifcationOSD();
    }

    public class DOUINotifierHelper : IDOUINotifier
    {
        private ILog _Logger;
        /// <summary>
        /// May be null, because every method reaches its service through ?. and a missing router
        /// ends as a logged failure or a false result. The logger has no such null check.
        /// </summary>
        public IPluginCommandRouter DOCommandRouter { get; private set; }

        public DOUINotifierHelper(IPluginCommandRouter commandRouter, ILog logger)
        {
            DOCommandRouter = commandRouter;
            _Logger = logger;
        }

        public void NotifyDOUI(string settingsName, object previousValue, object currentValue)
        {
            _Logger.Info($"Inform DO on new ChangedSettings of {settingsName}");

            // If the router or its annunciator is missing, the chain yields null, which never
            // equals Success, so it is logged below as a failure.
            var sendResult = DOCommandRouter?.Get<IClientAnnunciator>()?.
                    SendMessage(new SettingsChangedMessage(typeof(IAudio),
                    new List<ChangedSettings>
                    {
                        new ChangedSettings(
                            new SettingsName(settingsName), previousValue, currentValue)
                    }));
            // Any result other than Success is only logged, and the caller is never told that the
            // message did not get through.
            if(SendMessageResult.Success != sendResult)
            {
                _Logger.Error($"Failed to inform DO on new ChangedSettings of {settingsName}, result = {sendResult}");
            }
        }


        public bool SendRecordingSessionActivateNotifcationOSD()
        {
            IToast toast = DOCommandRouter?.Get<IToast>();
            var generic = new GenericDialogTemplate("AudioOverlayNotification", "IAudio", "Overlay_Audio_Background_Noise_Removal_Title", string.Empty);
            // This button activates the app. The two voice-isolation toasts below offer an Esc key
            // instead.
            generic.AddButton("Overlay_Audio_Button", "Audio", ToastButtonType.ActivateApp);
            var Toast = generic.ToToast();
            // With no toast service the comparison is null == Success, which is false, so the
            // method returns false.
            var result = (toast?.Add(Toast) == ToastAddRemoveResult.Success) ? true : false;

            _Logger.Info($"SendRecordingSessionActivateNotifcationOSD result {result}");
            return result;
        }

        public bool SendRecordingSessionWithSoloModeActivateNotifcationOSD()
        {
            IToast toast = DOCommandRouter?.Get<IToast>();
            // Builds the same layout as the next method, using the same template id, and differs
            // only in the description key.
            var generic = new GenericDialogTemplate("VoiceIsolationRemoveMyBackgroundNoise", "IAudio", "Overlay_Audio_RemoveMyBackgroundNoise_VoiceIsolation_Description", string.Empty);
            generic.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
            var result = (toast?.Add(generic.ToToast()) == ToastAddRemoveResult.Success) ? true : false;

            _Logger.Info($"SendRecordingSessionWithSoloModeActivateNotifcationOSD  result {result}");
            return result;
        }

        public bool SendRecordingSessionWithoutSoloModeActivateNotifcationOSD()
        {
            IToast toast = DOCommandRouter?.Get<IToast>();
            var generic = new GenericDialogTemplate("VoiceIsolationRemoveMyBackgroundNoise", "IAudio", "Overlay_Audio_RemoveMyBackgroundNoise_Description", string.Empty);
            generic.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
            var result = (toast?.Add(generic.ToToast()) == ToastAddRemoveResult.Success) ? true : false;

            _Logger.Info($"SendRecordingSessionWithoutSoloModeActivateNotifcationOSD  result {result}");
            return result;
        }
    }
}
