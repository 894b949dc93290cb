namespace NGA.Common
{
    /// <summary>
    /// Where the telemetry consent is mirrored in HKEY_LOCAL_MACHINE, as the console reads it.
    /// </summary>
    public static class Constants
    {
        public const string TelemetryRegKey = Helpers.TelemetryConsentConstants.TelemetryRegKey;

        /// <summary>1 once the consent has been confirmed (given or refused).</summary>
        public const string ConsentConfirmedRegValue = Helpers.TelemetryConsentConstants.ConsentConfirmedRegValue;
    }
}
