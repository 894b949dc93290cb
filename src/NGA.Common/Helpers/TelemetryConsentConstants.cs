namespace NGA.Common.Helpers
{
    /// <summary>
    /// Where the telemetry consent is mirrored in HKEY_LOCAL_MACHINE: the key and its DWORD values.
    /// </summary>
    public static class TelemetryConsentConstants
    {
        public const string TelemetryRegKey = @"SOFTWARE\Torritix\EMI";

        /// <summary>1 once the consent has been confirmed (given or refused), else 0 or missing.</summary>
        public const string ConsentConfirmedRegValue = "_TELEMETRY_CONSENT_CONFIRMED";

        public const string TelemetryConsentOverridePath = TelemetryRegKey;

        /// <summary>Set by an administrator to force the consent once: 1 yes, 2 no.</summary>
        public const string ConsentOverrideRegValue = "_TELEMETRY_CONSENT_OVERRIDE";
    }
}
