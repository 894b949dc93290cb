using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator
{
    /// <summary>
    /// Tells connected clients (the UI) that something they show changed.
    /// </summary>
    public interface IClientAnnunciator : IContract
    {
        ConnectionContext RegisterClient(ClientDescriptor descriptor);

        bool UnregisterClient(ClientDescriptor descriptor);

        bool ListenersExist();

        SendMessageResult SendMessage(Message message);
    }

    public sealed class ClientDescriptor
    {
        public ClientInfo ClientInfo { get; }

        public ClientDescriptor(ClientInfo clientInfo)
        {
            ClientInfo = clientInfo;
        }
    }

    public sealed class ConnectionContext
    {
        public Guid ConnectionId { get; }

        public ConnectionContext(Guid connectionId)
        {
            ConnectionId = connectionId;
        }
    }

    public enum SendMessageResult
    {
        Success = 0,
    }

    /// <summary>
    /// A message about one contract; Source is the client whose request caused it, if any.
    /// </summary>
    public abstract class Message
    {
        public Type Contract { get; }

        public ClientInfo Source { get; }

        protected Message(Type contract, ClientInfo source)
        {
            Contract = contract;
            Source = source;
        }
    }

    /// <summary>
    /// Asks clients to read the contract's state again.
    /// </summary>
    public sealed class RefreshMessage : Message
    {
        public RefreshMessage(Type contract, ClientInfo source = null)
            : base(contract, source)
        {
        }
    }

    public sealed class SettingsChangedMessage : Message
    {
        public List<ChangedSettings> ChangedSettings { get; }

        public SettingsChangedMessage(Type contract, List<ChangedSettings> changedSettings)
            : base(contract, null)
        {
            ChangedSettings = changedSettings;
        }
    }

    public sealed class MetadataChangedMessage : Message
    {
        public List<ChangedMetadata> ChangedMetadata { get; }

        public MetadataChangedMessage(Type contract, List<ChangedMetadata> changedMetadata)
            : base(contract, null)
        {
            ChangedMetadata = changedMetadata;
        }
    }

    public sealed class ChangedSettings
    {
        public SettingsName Name { get; }

        public object OldValue { get; }

        public object NewValue { get; }

        public ChangedSettings(SettingsName name, object oldValue, object newValue)
        {
            Name = name;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }

    public sealed class ChangedMetadata
    {
        public SettingsName Name { get; }

        public SettingsItemMetadata OldMetadata { get; }

        public SettingsItemMetadata NewMetadata { get; }

        public ChangedMetadata(SettingsName name, SettingsItemMetadata oldMetadata, SettingsItemMetadata newMetadata)
        {
            Name = name;
            OldMetadata = oldMetadata;
            NewMetadata = newMetadata;
        }
    }
}
