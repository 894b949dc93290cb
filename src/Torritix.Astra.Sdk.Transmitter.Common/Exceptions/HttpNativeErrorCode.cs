namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>
    /// Native socket error codes of a failed request.
    /// </summary>
    public enum HttpNativeErrorCode
    {
        /// <summary>WSAHOST_NOT_FOUND: no such host is known.</summary>
        DNS_NOT_FOUND = 11001
    }
}
