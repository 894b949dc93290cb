using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>
    /// A custom exception if the storage blob post receives any storage failure from the server
    /// </summary>
    [Serializable]
    public class LogFileClientStorageException : LogFileClientException
    {
        public LogFileClientStorageException(string message) : base(message)
        {
        }

        /// <summary>
        /// Carries the storage failure code and message from the server.
        /// </summary>
        public LogFileClientStorageException(string code, string message) : base(code, message)
        {

        }
    }
}
