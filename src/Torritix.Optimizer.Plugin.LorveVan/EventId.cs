namespace Torritix.Optimizer.Plugin.LorveVan
{
    /// <summary>
    /// The plugin's scheduler events. The survey and DPM events keep the numbers of the scheduler's
    /// EventID names that the survey and DPM classes register them under.
    /// </summary>
    internal enum EventId
    {
        SendTelemetrySettings = 1,
        SendTelemetryMonthlySettings = 2,
        GetTelemetryInitialSettings = 3,
        DiscoverabilityFindoutMore = 4,
        DiscoverabilityRetryMore = 5,
        SendTelemetryBmuData = 6,
        SendPowerCfgData = 7,
        ForceSchedulerRecheck = 8,
        Reserved1 = 9,
        Reserved2 = 10,
        CommercialSurvey = 700,
        PNPSCommercialSurvey = 701,
        CheckDPMIsInstalled = 702
    }
}
