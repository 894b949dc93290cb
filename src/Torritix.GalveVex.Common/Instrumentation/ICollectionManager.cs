using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.Ipc.EventedDcfIpc;

namespace Torritix.GalveVex.Instrumentation.CollectionManager.Interfaces
{
    /// <summary>The collection manager, an agent of its own: collects datatypes for its clients.</summary>
    public interface ICollectionManager
    {
        /// <summary>
        /// The items of the datatype (every item for <see cref="ItemId.All"/>), collected no longer
        /// ago than the datatype's default age allows.
        /// </summary>
        Task<IEnumerable<CollectedItem>> CollectDatatypeUsingDefaultAgeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId,
            CancellationToken ct);
    }

    /// <summary>One collected item as the collection manager hands it over.</summary>
    public sealed class CollectedItem
    {
        public CollectedItem(SerializedBlob serializedBlob)
        {
            SerializedBlob = serializedBlob;
        }

        public SerializedBlob SerializedBlob { get; }
    }
}
