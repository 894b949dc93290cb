using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Sdk.Common.PluginInterfaces.DataManager
{
    [Flags]
    public enum SupportFlags
    {
        None = 0,
        Streaming = 1,
        Registration = 2
    }

    public enum RegistrationState
    {
        Unknown = 0,
        Registered = 1
    }

    /// <summary>A client application known to a data manager.</summary>
    public sealed class ClientApplication
    {
        [JsonConstructor]
        public ClientApplication(ClientAppId id, string name)
        {
            Id = id;
            Name = name;
        }

        public ClientAppId Id { get; }

        public string Name { get; }

        /// <summary>Throws ArgumentException unless the application has an id and a name.</summary>
        public void Validate()
        {
            if (Id == null)
            {
                throw new ArgumentException("A client application needs an id", nameof(Id));
            }

            if (string.IsNullOrWhiteSpace(Name))
            {
                throw new ArgumentException($"Client application {Id} needs a name", nameof(Name));
            }
        }
    }

    /// <summary>Items of one datatype streamed to a subscriber.</summary>
    public sealed class DatatypeStreamingArg
    {
        public DatatypeStreamingArg(DatatypeId datatypeId, ItemId itemId, IEnumerable<IDatatypeItem> items)
        {
            DatatypeId = datatypeId;
            ItemId = itemId;
            Items = items;
        }

        public DatatypeId DatatypeId { get; }

        public ItemId ItemId { get; }

        public IEnumerable<IDatatypeItem> Items { get; }
    }

    public interface IStreamingSupport
    {
        /// <summary>Streams the datatype's items (of every item for ItemId.All) to the observer until the result is disposed.</summary>
        Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId,
            IObserver<DatatypeStreamingArg> observer, CancellationToken cancellationToken);
    }

    public interface IRegistrationSupport
    {
        Task<bool> SaveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken cancellationToken);

        Task<bool> IsClientRegisteredAsync(ClientAppId clientAppId, CancellationToken cancellationToken);

        Task<bool> RemoveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken cancellationToken);

        ValueTask<IEnumerable<(ClientAppId clientAppId, string clientAppName)>> GetKnownApplicationsAsync(CancellationToken cancellationToken);

        Task<string> GetClientApplicationNameAsync(ClientAppId clientAppId, CancellationToken cancellationToken);

        Task<List<ClientAppId>> GetRegisteredAppsAsync(CancellationToken cancellationToken);
    }
}
