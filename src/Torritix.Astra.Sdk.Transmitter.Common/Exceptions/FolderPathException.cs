/*
 * Serializable folder-path error deriving from AccessViolationException, so handlers catching
 * AccessViolationException also catch it; the constructors only forward the message and inner
 * exception to the base.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class FolderPathException : AccessViolationException
    {
        #region Constructors

        public FolderPathException()
        {
        }

        public FolderPathException(string message)
            : base(message)
        {
        }

        public FolderPathException(string message, Exception inner)
            : base(message, inner)
        {
        }

        #endregion
    }
}
