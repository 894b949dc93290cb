/*
 * Serializable Exception subtype for message-schema errors; its empty, message and
 * message-plus-inner constructors pass their arguments unchanged to Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class MessageSchemaException : Exception
    {
        #region Constructors

        public MessageSchemaException()
        {
        }

        public MessageSchemaException(string message)
            : base(message)
        {
        }

        public MessageSchemaException(string message, Exception inner)
            : base(message, inner)
        {
        }

        #endregion
    }
}
