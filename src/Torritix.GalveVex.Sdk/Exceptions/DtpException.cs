using System;
using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Sdk.Exceptions
{
    /// <summary>Failure of the data platform.</summary>
    public class DtpException : Exception
    {
        public DtpException(string message) : base(message)
        {
        }

        public DtpException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>Settable, so a Win32 error code can go with the message.</summary>
        public new int HResult
        {
            get => base.HResult;
            set => base.HResult = value;
        }
    }

    /// <summary>A plugin this one needs is not loaded.</summary>
    public class UnavailablePluginDependencyException : DtpException
    {
        public UnavailablePluginDependencyException(string message) : base(message)
        {
        }
    }

    /// <summary>The client already subscribed to this datatype and item.</summary>
    public class DuplicateSubscriptionException : DtpException
    {
        public DuplicateSubscriptionException(string subscription) : base($"Already subscribed: {subscription}")
        {
        }
    }

    /// <summary>There is no subscription to end.</summary>
    public class NotSubscribedException : DtpException
    {
        public NotSubscribedException(string subscription) : base($"Not subscribed: {subscription}")
        {
        }
    }
}

namespace Torritix.GalveVex.Sdk.Exceptions.Configuration
{
    public class ClientAlreadyRegisteredException : DtpException
    {
        public ClientAlreadyRegisteredException(ClientAppId clientAppId) : base($"Client {clientAppId} is already registered")
        {
        }
    }

    public class ClientNotRegisteredException : DtpException
    {
        public ClientNotRegisteredException(ClientAppId clientAppId) : base($"Client {clientAppId} is not registered")
        {
        }
    }
}

namespace Torritix.GalveVex.Sdk.Exceptions.DataManager
{
    /// <summary>A data-store or secure-file-store operation failed.</summary>
    public class DataStoreException : DtpException
    {
        public DataStoreException(string message) : base(message)
        {
        }

        public DataStoreException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
