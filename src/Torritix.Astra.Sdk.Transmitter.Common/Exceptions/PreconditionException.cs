/*
 * Serializable exception whose Message puts a fixed prefix before the given text; for example,
 * message "id missing" yields "PRECONDITION FAILED- id missing".
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class PreconditionException : Exception
    {
        #region Constructors

        public PreconditionException(string parameter, string message)
            : base($"PRECONDITION FAILED- {message}")
        {
        }

        #endregion
    }
}
