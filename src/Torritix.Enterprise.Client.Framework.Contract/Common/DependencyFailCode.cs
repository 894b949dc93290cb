namespace Torritix.Enterprise.Client.Framework.Contract.Common
{
    /// <summary>
    /// Which dependency a plugin failed on.
    /// </summary>
    public enum DependencyFailCode
    {
        ConfigurationError = 0,
        ApplyConfigFailed,
        ServiceUnavailable,
        PrereqsNotFound,
        ExternalInitializationFailure,
        ExternalFeatureInitFailCode01,
        ExternalFeatureInitFailCode03,
        ExternalFeatureInitFailCode04,
        ExternalFeatureInitFailCode05,
        ExternalFeatureInitFailCode06,
        ExternalFeatureInitFailCode07,
        FailToComeUpSoftDependGPOLocking,
        AnalyticsDataCollectionFailure,
        AudioAPOFailture,
        AudioPackageNotFound,
        AQMUpdateUnsupported,
        CollaborationKLTrialNotStated,
        CtpOpenTouchpadExclusiveFailed,
        PrivacyFeatureNotSupported,
    }
}
