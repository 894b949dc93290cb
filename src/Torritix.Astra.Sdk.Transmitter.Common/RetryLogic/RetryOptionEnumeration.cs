namespace Torritix.Astra.Sdk.Transmitter.Common.RetryLogic
{
    /// <summary>
    /// Retry strategies; each picks the base of the wait between attempts.
    /// </summary>
    public enum RetryOptionEnumeration
    {
        SimpleRetry,
        ExponentialWaitandretry,
        ExponentialWaitandretryForever,
        NoRetry
    }
}
