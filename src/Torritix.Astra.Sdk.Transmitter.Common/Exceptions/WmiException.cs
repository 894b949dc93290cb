/*
 * Serializable Exception subtype whose empty, message and message-plus-inner constructors forward
 * their arguments unchanged to Exception.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>
    /// A custom exception if WMI query fails
    /// </summary>
    [Serializable]
    public class WmiException : Exception
    {
        #region Constructors

        public WmiException()
        {
        }

        public WmiException(string message) : base(message)
        {
        }

        public WmiException(string message, Exception inner) : base(message, inner)
        {
        }

        #endregion
    }
}
