/*
 * Schedules, shows and tracks two one-time feedback toasts, a standard survey and a pNPS survey,
 * through the plugin scheduler, toast service and telemetry service. The register methods add a
 * one-time scheduler event when none with that EventID exists. The scheduler-event handlers check
 * the pop-up count kept in PersistentSettings. They query the notification state by launching a
 * signature-checked ForegroundWatcher.exe with "/notificationstate", then send the toast. They
 * raise the count and schedule a follow-up 7 days later until the count reaches 2, or retry in 4
 * hours when the state is not 5. The user-action handlers set the count to 2 when feedback is
 * given, so both guards then stop further toasts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Authentication;
using Torritix.Obviria;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Scheduler;
using LorveVan;

namespace Torritix.Optimizer.Plugin.LorveVan
{
    /// <summary>
    /// Provides utilities to send and handle commercial survey of the plugin.
    /// </summary>
    public static class CommercialSurvey
    {
        /// <summary>
        ///  Registers the commercial survey event.
        /// </summary>
        [Obsolete("This method is deprecated. Please reference https://issues.example/browse/GENESIS-12657")]
        public static void RegisterCommercialSurveyEvent()
        {
            // The standard event is not registered once the later-click count reaches 3 or the
            // pop-up count reaches 2.
            if (PersistentSettings.CommercialSurveyToastLaterClickCount >= ToastLaterClickBound)
            {
                return;
            }

            if (PersistentSettings.CommercialSurveyToastPopUpCount >= ToastPopUpBound)
            {
                return;
            }

            // This is true only when the scheduler exists and holds no event with this ID; an
            // empty event list also gives true. With a null scheduler, null == true is false, so
            // nothing is registered.
            bool isEmpty = _PluginScheduler?.GetEvents().All(x => x.EventID != EventID.CommercialSurvey) == true;
            _Logger.Info($"No existed commercial survey event: {isEmpty}");

            if (isEmpty)
            {
                // The offset is 15 days plus 3 hours. An event registered at 10:00 fires at 13:00
                // fifteen days later.
                _Logger.Info($"Register one time event ({DateTime.Now + Next15DaysWithAnchorPointOffset}) for commercial survey");
                _PluginScheduler?.RegisterOneTimeEvent(EventID.CommercialSurvey, DateTime.Now + Next15DaysWithAnchorPointOffset);
            }
        }

        /// <summary>
        /// Handle the scheduler event of the commercial survey.
        /// </summary>
        public static void HandleSchedulerEvent()
        {
            if (PersistentSettings.CommercialSurveyToastPopUpCount >= ToastPopUpBound)
            {
                return;
            }

            // Only a result equal to AcceptsNotifications (5) lets the toast be sent.
            if (GetSystemNotificationstate() == AcceptsNotifications)
            {
                if (SendCommercialSurveyToast())
                {
                    // The count rises only when the toast service returned 0. A failed send
                    // neither counts nor reschedules.
                    PersistentSettings.CommercialSurveyToastPopUpCount++;

                    // After the first successful toast the count is 1, so a follow-up is
                    // registered 7 days out. After the second it is 2, and no further event is
                    // registered.
                    if (PersistentSettings.CommercialSurveyToastPopUpCount < ToastPopUpBound)
                    {
                        _Logger.Info($"Failed to pass condition: Register one time event ({DateTime.Now + NextSchedulerTimeOffset}) for second attempt");
                        _PluginScheduler?.RegisterOneTimeEvent(EventID.CommercialSurvey, DateTime.Now + NextSchedulerTimeOffset);
                    }
                }
            }
            else
            {
                // The toast is not sent and the count is left unchanged. The same event is retried
                // 4 hours later.
                _Logger.Info($"Failed to pass condition: Register one time event ({DateTime.Now + SecondAttemptGetNotificationStateTimeOffset}) for second attempt");
                _PluginScheduler?.RegisterOneTimeEvent(EventID.CommercialSurvey, DateTime.Now + SecondAttemptGetNotificationStateTimeOffset);
            }
        }

        /// <summary>
        /// Handle the user action of the commercial survey.
        /// </summary>
        /// <param name="actionInfo">The information of user action.</param>
        public static void HandleUserAction(ActionInfo actionInfo)
        {
            // Actions from other toasts, including the pNPS toast, are ignored here.
            if (actionInfo.FriendlyName != _CommercialSurveyToastFriendlyName)
            {
                return;
            }

            // The action string is parsed back into the enum name that SendCommercialSurveyToast
            // put on the button. Any unparsable action is ignored.
            if (!Enum.TryParse(actionInfo.Action, out CommercialSurveyToastAction toastAction))
            {
                return;
            }

            if (toastAction == CommercialSurveyToastAction.CommercialSurveyGiveFeedback)
            {
                // Setting the count to the bound, not incrementing it, makes every later guard on
                // this count return early.
                PersistentSettings.CommercialSurveyToastPopUpCount = ToastPopUpBound;
            }
        }

        private static bool SendCommercialSurveyToast()
        {
            _Logger.Info("Send commercial survey toast");

            // The button action is the enum member's name, which HandleUserAction turns back into
            // the enum.
            var templateData = new OneButtonToastTemplate(_CommercialSurveyToastFriendlyName, nameof(ILorveVan), string.Empty, "Toast_CommercialSurvey_Title", CommercialSurveyToastAction.CommercialSurveyGiveFeedback.ToString(), "Toast_CommercialSurvey_GiveFeedback");
            // The {%value%} token is replaced with the WMI model string, or with an empty string
            // if the lookup failed.
            templateData.WordingTokenDictionary.Add(@"{%value%}", GetSystemModel());

            // The result is true only when both the router and the toast service exist and Add
            // returns 0. A null from either makes the comparison false.
            return _CommandRouter?.Get<IToast>()?.Add(templateData.ToToast()) == 0U;
        }

        /// <summary>
        ///  Registers the commercial survey event.
        /// </summary>
        [Obsolete("This method is deprecated. Please reference https://issues.example/browse/GENESIS-12568")]
        public static void RegisterPNPSCommercialSurveyEvent()
        {
            // Registration is skipped once two pNPS toasts have counted, or when the model matches
            // none of the supported names.
            if (PersistentSettings.PNPSCommercialSurveyToastPopUpCount >= ToastPopUpBound
                || !IsPNPSSupportModel()
               )
            {
                return;
            }

            bool isEmpty = _PluginScheduler?.GetEvents().All(x => x.EventID != EventID.PNPSCommercialSurvey) == true;
            _Logger.Info($"No existed commercial survey event: {isEmpty}");

            if (isEmpty)
            {
                // The offset is 75 days plus 3 hours.
                _Logger.Info($"Register one time event ({DateTime.Now + Next75DaysWithAnchorPointOffset}) for pNPS commercial survey");
                _PluginScheduler?.RegisterOneTimeEvent(EventID.PNPSCommercialSurvey, DateTime.Now + Next75DaysWithAnchorPointOffset);
            }
        }

        /// <summary>
        /// A match is a case-insensitive substring test against each supported name. For example,
        /// "Latitude 7420" contains "LATITUDE", so the result is true. An empty model returns
        /// false.
        /// </summary>
        private static bool IsPNPSSupportModel()
        {
            string model = GetSystemModel();
            if (!string.IsNullOrEmpty(model))
            {
                foreach (string t in PNPSSupportedModels)
                {
                    if (model.ToUpper().Contains(t.ToUpper()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Handle the scheduler event of the pNPS commercial survey.
        /// </summary>
        [Obsolete("This method is deprecated. Please reference https://issues.example/browse/GENESIS-12568")]
        public static void HandlePNPSSchedulerEvent()
        {
            // This mirrors HandleSchedulerEvent, but uses the pNPS counter, toast and event ID.
            if (PersistentSettings.PNPSCommercialSurveyToastPopUpCount >= ToastPopUpBound)
            {
                return;
            }

            if (GetSystemNotificationstate() == AcceptsNotifications)
            {
                if (SendPNPSCommercialSurveyToast())
                {
                    PersistentSettings.PNPSCommercialSurveyToastPopUpCount++;

                    if (PersistentSettings.PNPSCommercialSurveyToastPopUpCount < ToastPopUpBound)
                    {
                        _Logger.Info($"Failed to pass condition: Register one time event ({DateTime.Now + NextSchedulerTimeOffset}) for second attempt");
                        _PluginScheduler?.RegisterOneTimeEvent(EventID.PNPSCommercialSurvey, DateTime.Now + NextSchedulerTimeOffset);
                    }
                }
            }
            else
            {
                _Logger.Info($"Failed to pass condition: Register one time event ({DateTime.Now + SecondAttemptGetNotificationStateTimeOffset}) for second attempt");
                _PluginScheduler?.RegisterOneTimeEvent(EventID.PNPSCommercialSurvey, DateTime.Now + SecondAttemptGetNotificationStateTimeOffset);
            }
        }

        /// <summary>
        /// Handle the user action of the pNPS commercial survey.
        /// </summary>
        /// <param name="actionInfo">The information of user action.</param>
        public static void HandlePNPSUserAction(ActionInfo actionInfo)
        {
            if (actionInfo.FriendlyName != _PNPSCommercialSurveyToastFriendlyName)
            {
                return;
            }

            String actionType = "";
            // The count is captured before it may be set to the bound below, so telemetry reports
            // the value as it was when the user clicked.
            string noticeTimes = PersistentSettings.PNPSCommercialSurveyToastPopUpCount.ToString();
            // This is an ordinal comparison that ignores case. A click on the toast body arrives
            // as this fixed ID, not as an enum name.
            bool isClickToast = String.Compare(actionInfo.Action, _ClickToastId, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0;
            // The handler returns only when the action is neither an enum name nor the click ID. A
            // click-ID match goes on to the isClickToast branch.
            if (!Enum.TryParse(actionInfo.Action, out CommercialSurveyToastAction toastAction) && !isClickToast)
            {
                return;
            }

            // Any other parsed enum value leaves actionType empty, but telemetry is still sent.
            if (toastAction == CommercialSurveyToastAction.PNPSCommercialSurveyGiveFeedback)
            {
                PersistentSettings.PNPSCommercialSurveyToastPopUpCount = ToastPopUpBound;
                actionType = "ShareFeedback";
            }
            else if (isClickToast)
            {
                actionType = "Body";
            }

            // A telemetry failure is logged and swallowed, so a handled action never throws from
            // here.
            try
            {
                var telemetryEvent = new ComplexEvent
                {
                    Tag = new EventTag {Value = "DO-Toast-pNPSCommercialSurvey"},
                    KeyValuePairs =
                        new List<KeyValuePair<string, string>>()
                };
                telemetryEvent.KeyValuePairs.Add(new KeyValuePair<string, string>("NotificationTrigger", noticeTimes));
                telemetryEvent.KeyValuePairs.Add(new KeyValuePair<string, string>("Action", actionType));
                _CommandRouter?.Get<ITelemetry>()?.Send(telemetryEvent);
            }
            catch (Exception ex)
            {
                _Logger.Error("Send telemetry failed.", ex);
            }
        }

        private static bool SendPNPSCommercialSurveyToast()
        {
            _Logger.Info("Send PNPS commercial survey toast");

            var templateData = new OneButtonToastTemplate(_PNPSCommercialSurveyToastFriendlyName, nameof(ILorveVan), string.Empty, "Toast_PNPSCommercialSurvey_Title", CommercialSurveyToastAction.PNPSCommercialSurveyGiveFeedback.ToString(), "Toast_CommercialSurvey_GiveFeedback");
            templateData.WordingTokenDictionary.Add(@"{%value%}", GetSystemModel());

            // This uses the same success test as the standard toast; telemetry is sent only after
            // a successful Add.
            bool bOK = _CommandRouter?.Get<IToast>()?.Add(templateData.ToToast()) == 0U;
            if (bOK)
            {
                try
                {
                    var telemetryEvent = new ComplexEvent
                    {
                        Tag = new EventTag { Value = "DO-Toast-pNPSCommercialSurvey-Sent" },
                        KeyValuePairs =
                            new List<KeyValuePair<string, string>>()
                    };
                    // The caller raises the count only after this returns, so +1 reports this
                    // toast's ordinal. For the first toast, "1" is sent.
                    string noticeTimes = (PersistentSettings.PNPSCommercialSurveyToastPopUpCount + 1).ToString();
                    telemetryEvent.KeyValuePairs.Add(new KeyValuePair<string, string>("NotificationTrigger", noticeTimes));
                    _CommandRouter?.Get<ITelemetry>()?.Send(telemetryEvent);
                }
                catch (Exception ex)
                {
                    _Logger.Error("Send telemetry failed.", ex);
                }
            }
            return bOK;
        }

        private static string GetSystemModel()
        {
            var model = "";
            try
            {
                // The query is a WMI lookup; if several objects come back, the last one's Model
                // wins.
                using (var searcher = new ManagementObjectSearcher("SELECT Model FROM Win32_ComputerSystem"))
                {
                    foreach (var mgmtObj in searcher.Get().OfType<ManagementObject>())
                    {
                        model = mgmtObj["Model"].ToString();
                    }
                }
            }
            catch
            {
                _Logger.Error("Unable to get System Model info");
            }
            return model;
        }

        private static int GetSystemNotificationstate()
        {
            // This runs before the launch, so a signature failure throws out of the handler and no
            // process is started.
            ValidateTorritixSigned(_AppPerfForegroundWatcherPath);

            const string param = "/notificationstate";
            // The result is the int returned by the launch delegate, logged and passed back
            // unchanged for comparison with AcceptsNotifications.
            int notificationstate = _LaunchProcess.Invoke(_AppPerfForegroundWatcherPath, param, true);
            _Logger.Info($"Notification state result: {notificationstate}");
            return notificationstate;
        }

        [ExcludeFromCodeCoverage]
        private static void ValidateTorritixSigned(string path)
        {
            try
            {
                // Only the constructor's check matters; the reference is disposed at once.
                using (new UnmanagedDllReference(path))
                {
                    // Intentionally left blank.
                }
            }
            catch (AuthenticationException ex)
            {
                _Logger.Fatal($"{nameof(CommercialSurvey)}: No valid signature found on " + path, ex);
                // The exception is rethrown after the fatal log, so the caller stops.
                throw;
            }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CommercialSurvey));
        private static readonly string _AppPerfForegroundWatcherPath = Path.Combine(ApplicationData.InstallFolder, "ForegroundWatcher.exe");
        private const string APP_PERF_FOREGROUND_WATCHER = "ForegroundWatcher";
        private const string _CommercialSurveyToastFriendlyName = "CommercialSurvey";
        private const string _PNPSCommercialSurveyToastFriendlyName = "PNPSCommercialSurvey";
        private static readonly int AcceptsNotifications = 5;
        private static readonly int ToastLaterClickBound = 3;
        /// <summary>
        /// This bound serves both counters: each survey shows at most two counted toasts.
        /// </summary>
        private static readonly int ToastPopUpBound = 2;
        private static readonly TimeSpan SecondAttemptGetNotificationStateTimeOffset = new TimeSpan(4, 0, 0);
        /// <summary>
        /// The follow-up after a successful first toast comes 7 days later.
        /// </summary>
        private static readonly TimeSpan NextSchedulerTimeOffset = new TimeSpan(7, 0, 0, 0);
        private static readonly TimeSpan Next15DaysWithAnchorPointOffset = new TimeSpan(15, 0, 0, 0) + new TimeSpan(3, 0, 0);
        private static readonly TimeSpan Next75DaysWithAnchorPointOffset = new TimeSpan(75, 0, 0, 0) + new TimeSpan(3, 0, 0);
        private static readonly List<string> PNPSSupportedModels = new List<string> { "Latitude", "Precision", "Optiplex" };
        /// <summary>
        /// This is null when no plugin instance exists. The ?. calls then skip every scheduler
        /// action.
        /// </summary>
        private static readonly IPluginScheduler _PluginScheduler = Plugin<LorveVan>.Instance?.Scheduler;
        private static readonly IPluginCommandRouter _CommandRouter = Plugin<LorveVan>.Instance?.CommandRouter;
        /// <summary>
        /// Holding the launcher as a delegate field lets GetSystemNotificationstate call it through
        /// Invoke.
        /// </summary>
        private static readonly Func<string, string, bool, int> _LaunchProcess = LogonUser.LaunchProcess;
        private static string _ClickToastId = "F6153A96-A46E-497E-9C5C-E03E9D7C0610";
    }
}
