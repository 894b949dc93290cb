using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.DtpAdapter
{
    /// <summary>
    /// The data telemetry platform (DTP): one-off collection, periodic collection and analytics
    /// over a time range, and subscriptions. Datatypes are asked for by their Type.
    /// </summary>
    public interface IDtpAdapter : IContract
    {
        bool IsDtpReady();

        bool IsDtpInstalled();

        bool RequestPeriodicCollections(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs);

        List<StampedDatatypeItem> RetrievePeriodicCollectionData(Type datatypeTypes, DateTimeOffset fromTime, DateTimeOffset toTime);

        void CancelPeriodicRequests(Guid appId, List<Type> datatypeTypes);

        bool RequestPeriodicCollectionsForAnalytics(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs);

        List<StampedDatatypeItem> RetrieveAnalytics(Type datatypeTypes, DateTimeOffset fromTime, DateTimeOffset toTime);

        void CancelPeriodicRequestsForAnalytics(Guid appId, List<Type> datatypeTypes);

        List<StampedDatatypeItem> CollectData(Type datatypeTypes);

        /// <summary>
        /// The plugin of pluginType gets the items through IDtpCallback.
        /// </summary>
        bool Subscribe(Guid appId, Type pluginType, List<Type> datatypeTypes);

        bool Unsubscribe(Guid appId, List<Type> datatypeTypes);
    }

    /// <summary>
    /// A plugin that takes the items of its DTP subscriptions.
    /// </summary>
    public interface IDtpCallback
    {
        void ReceiveSubscriptionData(List<StampedDatatypeItem> items);
    }

    /// <summary>
    /// One collected value: ItemId names the instance (a processor, a disk, "Cpu_total"), Value is
    /// an object of the datatype asked for.
    /// </summary>
    public sealed class StampedDatatypeItem
    {
        public string ItemId { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public object Value { get; set; }
    }
}
