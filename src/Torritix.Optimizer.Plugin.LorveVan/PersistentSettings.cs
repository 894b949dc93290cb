using Torritix.Obviria.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Optimizer.Plugin.LorveVan
{
    /// <summary>
    /// Persisted plugin state with defaults that apply until a value is set. The counters here
    /// bound how many times toasts are shown and uninstalls are tried.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class PersistentSettings : Config<PersistentSettings>
    {
        /// <summary>
        /// First time product launch
        /// <Note> IsFirstLaunch bool config was not removed to make smooth upgrades from DCA1.x version.
        /// In newer version IsFirstLaunch will not be used.
        /// </Note>
        /// </summary>
        public static ConfigValue<bool> IsFirstLaunch
        {
            get { return Get(true); }
            set { Set(value); }
        }

        /// <summary>
        /// Onboarding completed
        /// </summary>
        public static ConfigValue<bool> GUIOnboardingComplete
        {
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>
        /// Json string upon onboarding complete
        /// </summary>
        public static ConfigValue<string> InitialSettings
        {
            get { return Get(""); }
            set { Set(value); }
        }

        /// <summary>
        /// Latest settings change cached
        /// </summary>
        public static ConfigValue<string> CachedSettings
        {
            get { return Get(""); }
            set { Set(value); }
        }

        /// <summary>
        /// Flag indicating in-app on-boarding settings have been sent (local computer/user as primary key)
        /// </summary>
        public static ConfigValue<bool> InitialSettingsSent
        {
            get { return Get(false); }
            set { Set(value); }
        }
        /// <summary>
        /// Option to identify whether GUI need to launch or not
        /// </summary>
        public static ConfigValue<bool> IsGUIFirstLaunched
        {
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets if onboarding has been sent on user logon.
        /// </summary>
        public static ConfigValue<bool> HasSentOnBoardingOnUserLogon
        {
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the commercial survey click count.
        /// </summary>
        public static ConfigValue<int> CommercialSurveyToastLaterClickCount
        {
            // -1 is the default here, unlike the other counters, which start at 0.
            get { return Get(-1); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the commercial survey pop up count.
        /// </summary>
        public static ConfigValue<int> CommercialSurveyToastPopUpCount
        {
            get { return Get(0); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the commercial survey for PNPS pop up count.
        /// </summary>
        public static ConfigValue<int> PNPSCommercialSurveyToastPopUpCount
        {
            get { return Get(0); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets count of sent DPMIsDetected notification.
        /// </summary>
        public static ConfigValue<int> DPMIsDetectedNotificationCount
        {
            // Compared against MaxToastDisplayCount (3) in DpmInstallationDetector. Once it
            // reaches 3, no further detection event is scheduled.
            get { return Get(0); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets DPeM version details
        /// </summary>
        public static ConfigValue<string> DPeMVersion
        {
            get { return Get(""); }
            set { Set(value); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether user gave consent to uninstall DPM or not.
        /// </summary>
        public static ConfigValue<bool> DPMUninstallationUserConsent
        {
            // Once true, this stays set. No further toasts are sent and the scheduled check is
            // dropped.
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets count of DPM uninstallation attempted by DCA.
        /// </summary>
        public static ConfigValue<int> DPMUninstallCount
        {
            // Raised before each uninstall attempt. Attempts stop at 3 whether they succeeded or
            // not.
            get { return Get(0); }
            set { Set(value); }
        }
    }
}
