namespace Torritix.Astra.Sdk.Transmitter.Common.RetryLogic
{
    /// <summary>
    /// What the caller should do with a message after an upload. The SDK sets Retry,
    /// FailureRetryLater and TerminateSDK; the transmitter reads them as RetryLater and
    /// Reregister, so each pair shares one value.
    /// </summary>
    public enum TransmissionActionResult
    {
        Successful,
        Retry,
        RetryLater = Retry,
        FailureRetryLater = Retry,
        TerminateSDK,
        Reregister = TerminateSDK,
        FailureIgnore
    }
}
