namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// Identifies an event within its application. Any int casts to it; the named members are ids
    /// that several parts share.
    /// </summary>
    public enum EventID
    {
        CommercialSurvey = 700,
        PNPSCommercialSurvey = 701,
        AwsDpmInstalled = 702
    }
}
