/*
 * Serializable SecurityException subtype for data-security failures; its three constructors pass
 * the message and inner exception straight to SecurityException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class DataSecurityException : SecurityException
    {
        #region Constructors

        public DataSecurityException()
        {
        }

        public DataSecurityException(string message)
            : base(message)
        {
        }

        public DataSecurityException(string message, Exception inner)
            : base(message, inner)
        {
        }

        #endregion
    }
}
