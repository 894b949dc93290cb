namespace Torritix.Astra.Sdk.Transmitter.Common.Logging
{
    /// <summary>
    /// Which SDK log lines are written; Disable writes no log file.
    /// </summary>
    public enum SDKLogLevel
    {
        Disable,
        All,
        Info,
        Error
    }
}
