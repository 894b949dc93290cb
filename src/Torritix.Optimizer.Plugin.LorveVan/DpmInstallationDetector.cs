/*
 * Decides when to remind an administrator that DPM is installed and, once they consent, removes
 * it. RegisterCheckDPMIsInstalledEvent schedules a one-time AwsDpmInstalled scheduler event. When
 * that event fires, HandleSchedulerEvent either waits for a user logon or shows a toast and
 * reschedules itself, so reminders repeat until the persisted notification count reaches its
 * limit. A toast button action reaches HandleUserAction, which records consent and starts
 * UninstallDpm. PersistentSettings holds the state shared between runs: the notification count,
 * the consent flag and the uninstall attempt count.
 */
using Torritix.Obviria;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Scheduler;
using LorveVan;
using Torritix.Optimizer.Common;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Torritix.Optimizer.Plugin.LorveVan
{
    public static class DpmInstallationDetector
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DpmInstallationDetector));
        /// <summary>
        /// Null when no plugin instance exists; SendDpmIsDetectedToast then shows nothing.
        /// </summary>
        private static readonly IPluginCommandRouter _CommandRouter = Plugin<LorveVan>.Instance?.CommandRouter;

        /// <summary>
        /// Every method here that schedules or unregisters the AwsDpmInstalled event goes through
        /// this scheduler.
        /// </summary>
        private static readonly IPluginScheduler _PluginScheduler = Plugin<LorveVan>.Instance?.Scheduler;

        /// <summary>
        /// Compared against DPMIsDetectedNotificationCount: with 3, toasts go out at counts 0, 1
        /// and 2, and then scheduling stops.
        /// </summary>
        private static readonly int MaxToastDisplayCount = 3;
        /// <summary>
        /// Caps uninstall attempts across restarts, since DPMUninstallCount is persisted and
        /// incremented before each attempt.
        /// </summary>
        private static readonly int MaxUninstallCount = 3;

        //must match friendlyName in DPMIsDetected_NoGroupPolicy_Toast.json
        private const string _DPMIsDetectedNoGroupPolicyToastFriendlyName = "DPMIsDetected_NoGroupPolicy_Toast"; 

        //must match friendlyName in DPMIsDetected_HasGroupPolicy_Toast.json
        private const string _DPMIsDetectedHasGroupPolicyToastFriendlyName = "DPMIsDetected_HasGroupPolicy_Toast"; 

        //must match Action in NoGroupPolicy json file
        private const string _UninstallDpmActionId = "DpmInstallationDetectorUninstallDpm";

        /// <summary>
        /// Schedules the next DPM check unless the reminder limit is reached or an AwsDpmInstalled
        /// event is already registered.
        /// </summary>
        public static void RegisterCheckDPMIsInstalledEvent()
        {
            if (PersistentSettings.DPMIsDetectedNotificationCount >= MaxToastDisplayCount)
            {
                return;
            }

            // True only when the scheduler lists no AwsDpmInstalled event, and an empty list
            // counts as true. It is false when the scheduler or its event list is null, so nothing
            // is registered then.
            bool hasScheduledEvent = _PluginScheduler?.GetEvents()?.All(x => x.EventID != EventID.AwsDpmInstalled) ?? false;
            if (hasScheduledEvent)
            {
                // Uses the recorded install time and falls back to the update time when the
                // install time string is empty; both are parsed with the invariant culture.
                DateTime installDatetime = DateTime.MinValue;
                string datestring = ConfigurationManager.GetInstallDateTime();
                installDatetime = string.IsNullOrEmpty(datestring) ? DateTime.MinValue : Convert.ToDateTime(datestring, CultureInfo.InvariantCulture);
                if (installDatetime == DateTime.MinValue)
                {
                    datestring = ConfigurationManager.GetUpdateDateTime();
                    installDatetime = string.IsNullOrEmpty(datestring) ? DateTime.MinValue : Convert.ToDateTime(datestring, CultureInfo.InvariantCulture);
                }

                // DPM can install after the DCA install, during this 24 hours period. 
                // There is no need to re-register a scheduler event if install is recently done or during silent mode.
                if (DPMInfo.InstallDateTime > installDatetime || (System.DateTime.Now - installDatetime) >= TimeSpan.FromDays(1) || ConfigurationManager.IsSilentInstall())
                {
                    // An event is registered when DPM was installed after this product, when a day
                    // has passed since this product's install, or when the install was silent. The
                    // first reminder comes one minute out and later ones come a week out.
                    DateTime oneTimeEventDateTime = (PersistentSettings.DPMIsDetectedNotificationCount == 0) ? DateTime.Now + TimeSpan.FromMinutes(1) : System.DateTime.Now + TimeSpan.FromDays(7);
                    _Logger.Info($"Register one time event ({oneTimeEventDateTime}) for dpm is installed event");
                    // The event never fires before the quiet period ends: a check due at 10:01
                    // with the quiet period ending at 12:00 is registered for 12:00.
                    _PluginScheduler?.RegisterOneTimeEvent(EventID.AwsDpmInstalled, oneTimeEventDateTime > OobeCheck.QuietPeriodCompleteDateTime ? oneTimeEventDateTime : OobeCheck.QuietPeriodCompleteDateTime);
                }
            }
        }

        /// <summary>
        /// Unregistering first removes the event that just fired, so the
        /// RegisterCheckDPMIsInstalledEvent call below does not find it and skip registration.
        /// </summary>
        public static void HandleSchedulerEvent()
        {
            _PluginScheduler.UnregisterEvent(EventID.AwsDpmInstalled);

            // User maybe not login, check again (LogonUSer_Logon) later.
            if (!LogonUser.HasActiveUserConsole())
            {
                // Removing the handler before adding it keeps a single subscription when this path
                // runs more than once before anyone logs on.
                LogonUser.EventOccurred -= LogonUser_EventOccurred;
                LogonUser.EventOccurred += LogonUser_EventOccurred;
                return;
            }
                
            // A toast goes out only while DPM is installed, the user has not already consented to
            // removal, and the console user is an administrator.
            if (DPMInfo.IsInstalled && !PersistentSettings.DPMUninstallationUserConsent && LogonUser.LogonUserHasAdminPrivilege())
            {
                SendDpmIsDetectedToast();
                // The count is raised after sending, so the re-registration below sees the new
                // count and stops once it reaches MaxToastDisplayCount.
                PersistentSettings.DPMIsDetectedNotificationCount = PersistentSettings.DPMIsDetectedNotificationCount + 1;
                RegisterCheckDPMIsInstalledEvent(); // TorritixOptimizerPlugin will send the toast notification to next user if no one is login.
            }
        }

        [ExcludeFromCodeCoverage]
        public static void HandleUserAction(ActionInfo actionInfo)
        {
            // The action ID arrives from the button that SendDpmIsDetectedToast adds to the
            // no-group-policy toast.
            if (actionInfo.Action == _UninstallDpmActionId)
            {
                _PluginScheduler.UnregisterEvent(EventID.AwsDpmInstalled);
                // Persisted consent makes HandleSchedulerEvent skip any further toasts.
                PersistentSettings.DPMUninstallationUserConsent = true;

                UninstallDpm();
            }
        }

        [ExcludeFromCodeCoverage]
        public static void UninstallDpm()
        {
            // Does nothing when DPM is absent or after MaxUninstallCount attempts.
            if (!DPMInfo.IsInstalled || PersistentSettings.DPMUninstallCount >= MaxUninstallCount)
            {
                return;
            }

            // Incremented before the background work starts, so an attempt is counted whether or
            // not the uninstall succeeds.
            PersistentSettings.DPMUninstallCount = PersistentSettings.DPMUninstallCount + 1;

            // Runs in the background and is not awaited; the caller returns at once and the
            // outcome is only logged.
            Task.Run(
                () =>
                {
                    string productCode = DPMInfo.ProductCode;
                    // Only a product code in GUID form is placed into the command line below.
                    if (!Guid.TryParse(productCode, out Guid _))
                    {
                        _Logger.Warn("Uninstall DPM skipped: invalid product code");
                        return;
                    }

                    string fileName = Environment.SystemDirectory + @"\cmd.exe";
                    // Runs a quiet MSI uninstall of the product code through cmd /c: /x removes
                    // the product and /qn shows no UI.
                    string arguments = @"/c MsiExec.exe /x " + productCode + @" /qn";
                    int result = LogonUser.LaunchProcessUsingAdvApiWithAdminPrivilege(fileName, arguments, true);
                    if (result != 0)
                    {
                        _Logger.Warn($"Uninstall DPM failed with error code: {result}");
                    }
                });
        }
        /// <summary>
        /// Picks the toast by whether DPM is under group policy. Only the no-policy toast offers
        /// the uninstall button and carries the product code. Without a toast service, nothing is
        /// shown.
        /// </summary>
        private static void SendDpmIsDetectedToast()
        {
            _Logger.Info("Send DPM is detected toast");

            if(!DPMInfo.IsGPOEnabled)
            {
                GenericActionCenterTemplate template = new GenericActionCenterTemplate(_DPMIsDetectedNoGroupPolicyToastFriendlyName, "ILorveVan", string.Empty, "Toast_DO_DPMIsDetected_NoGroupPolicy_Description");
                template.AddButton("Toast_DO_DPMIsDetected_NoGroupPolicy_Button", _UninstallDpmActionId, ToastButtonType.Protocol);
                template.NotificationData.Add("ProductCode", DPMInfo.ProductCode);
                var toast = _CommandRouter?.Get<IToast>();
                var toastModel = template.ToToast();
                if (toast == null)
                {
                    return;
                }

                toast.Add(toastModel);
            }
            else
            {
                GenericActionCenterTemplate template = new GenericActionCenterTemplate(_DPMIsDetectedHasGroupPolicyToastFriendlyName, "ILorveVan", string.Empty, "Toast_DO_DPMIsDetected_HasGroupPolicy_Description");
                var toast = _CommandRouter?.Get<IToast>();
                var toastModel = template.ToToast();
                if (toast == null)
                {
                    return;
                }

                toast.Add(toastModel);
            }
        }

        [ExcludeFromCodeCoverage]
        private static void LogonUser_EventOccurred(object sender, LogonEventArgs e)
        {
            _Logger.Info($"Logon event type: {e.Type}");

            // check user logon event on state change when no user is login from scheduler event
            if (e.Type == LogonEventType.Logon)
            {
                // wait for 1 minute before check dpm otherwise toast would display when user is not ready.
                _PluginScheduler.RegisterOneTimeEvent(EventID.AwsDpmInstalled, DateTime.Now.AddMinutes(1));
                // Unsubscribing after the first logon means later logons do not schedule again
                // until HandleSchedulerEvent subscribes anew.
                LogonUser.EventOccurred -= LogonUser_EventOccurred;
            }
        }
    }
}
