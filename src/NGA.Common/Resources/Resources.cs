using System.Resources;

namespace NGA.Resources
{
    /// <summary>
    /// The strings of the notification manager's plugins and the console's pages
    /// (Resources.resx), looked up by name and culture; a culture without its own strings falls
    /// back to the English ones.
    /// </summary>
    public static class Resources
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager("NGA.Resources.Resources", typeof(Resources).Assembly);

        public static string AboutView_Gear_Text => ResourceManager.GetString(nameof(AboutView_Gear_Text));

        public static string AboutView_Main_Text => ResourceManager.GetString(nameof(AboutView_Main_Text));

        public static string AboutView_LicenseAgreement_Text => ResourceManager.GetString(nameof(AboutView_LicenseAgreement_Text));

        public static string AboutView_PrivacyNotice_Text => ResourceManager.GetString(nameof(AboutView_PrivacyNotice_Text));

        public static string AboutView_Url_LicenseAgreement => ResourceManager.GetString(nameof(AboutView_Url_LicenseAgreement));

        public static string AboutView_Url_PrivacyNotice => ResourceManager.GetString(nameof(AboutView_Url_PrivacyNotice));

        public static string AboutView_Version_Text => ResourceManager.GetString(nameof(AboutView_Version_Text));

        public static string CopyRight_Text => ResourceManager.GetString(nameof(CopyRight_Text));

        public static string MYDELL_CONSOLE => ResourceManager.GetString(nameof(MYDELL_CONSOLE));

        public static string MYDELL_APP_THICKCLIENT_HEADER => ResourceManager.GetString(nameof(MYDELL_APP_THICKCLIENT_HEADER));

        public static string Ok_Button => ResourceManager.GetString(nameof(Ok_Button));

        public static string Url_Torritix => ResourceManager.GetString(nameof(Url_Torritix));

        public static string Preferences_GearMenuItem => ResourceManager.GetString(nameof(Preferences_GearMenuItem));

        public static string Preferences_Header_Text => ResourceManager.GetString(nameof(Preferences_Header_Text));

        public static string Preferences_Title => ResourceManager.GetString(nameof(Preferences_Title));

        public static string PrivacyNoticeText => ResourceManager.GetString(nameof(PrivacyNoticeText));

        public static string Preferences_PrivacyNotice_Text => ResourceManager.GetString(nameof(Preferences_PrivacyNotice_Text));

        public static string NotificationsText => ResourceManager.GetString(nameof(NotificationsText));

        public static string Preferences_Notifications_Text => ResourceManager.GetString(nameof(Preferences_Notifications_Text));

        public static string CriticalAlertsText => ResourceManager.GetString(nameof(CriticalAlertsText));

        public static string Preferences_CriticalAlerts_Text => ResourceManager.GetString(nameof(Preferences_CriticalAlerts_Text));

        public static string RestoreAlerts => ResourceManager.GetString(nameof(RestoreAlerts));

        public static string ProductRegistration_GearMenuItem => ResourceManager.GetString(nameof(ProductRegistration_GearMenuItem));

        public static string Url_TorritixProductRegistration => ResourceManager.GetString(nameof(Url_TorritixProductRegistration));

        public static string UserGuide_GearMenuItem => ResourceManager.GetString(nameof(UserGuide_GearMenuItem));

        public static string UserGuideUrl => ResourceManager.GetString(nameof(UserGuideUrl));

        public static string PrivacyHTML => ResourceManager.GetString(nameof(PrivacyHTML));
    }
}
