using System;
using System.Collections.Generic;
using System.Reflection;
using DataPlatform;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using Torritix.Obviria.Logger;

namespace Torritix.Optimizer.Plugin.DtpAdapter
{
    /// <summary>
    /// The service's way to the data platform (DTP) for the other plugins: one-off and periodic
    /// collection, analytics over a time range and subscriptions. A subscriber gets its items through
    /// <see cref="IDtpCallback"/> of the contract it names, reached through the command router.
    /// </summary>
    [PluginInfo("23331AB5-DD90-4E58-B866-C683F642B69A", "DtpAdapter", Version = "1.0",
                Description = "Data platform adapter plugin.")]
    public sealed class DtpAdapter : Plugin<DtpAdapter>, IDtpAdapter
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DtpAdapter));

        private static readonly MethodInfo _GetContract = typeof(IPluginCommandRouter).GetMethod(nameof(IPluginCommandRouter.Get));

        private readonly Platform _Platform = new Platform();

        public DtpAdapter(IAgent agent) : base(agent)
        {
        }

        protected override void OnStart()
        {
            _Platform.Start();
        }

        protected override void OnStop()
        {
            _Platform.Dispose();
        }

        public bool IsDtpInstalled()
        {
            return _Platform.IsInstalled;
        }

        public bool IsDtpReady()
        {
            return _Platform.IsReady;
        }

        public bool RequestPeriodicCollections(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs)
        {
            return Request(appId, datatypeTypes, requestDuration, intervalInSecs, false);
        }

        public List<StampedDatatypeItem> RetrievePeriodicCollectionData(Type datatypeTypes, DateTimeOffset fromTime, DateTimeOffset toTime)
        {
            return _Platform.Retrieve(datatypeTypes, fromTime, toTime);
        }

        public void CancelPeriodicRequests(Guid appId, List<Type> datatypeTypes)
        {
            _Platform.CancelPeriodic(appId, datatypeTypes, false);
        }

        public bool RequestPeriodicCollectionsForAnalytics(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs)
        {
            return Request(appId, datatypeTypes, requestDuration, intervalInSecs, true);
        }

        public List<StampedDatatypeItem> RetrieveAnalytics(Type datatypeTypes, DateTimeOffset fromTime, DateTimeOffset toTime)
        {
            return _Platform.RetrieveAnalytics(datatypeTypes, fromTime, toTime) ?? Unknown(datatypeTypes);
        }

        public void CancelPeriodicRequestsForAnalytics(Guid appId, List<Type> datatypeTypes)
        {
            _Platform.CancelPeriodic(appId, datatypeTypes, true);
        }

        public List<StampedDatatypeItem> CollectData(Type datatypeTypes)
        {
            return _Platform.Collect(datatypeTypes) ?? Unknown(datatypeTypes);
        }

        /// <summary>
        /// The items go to the plugin implementing pluginType (a contract) as they are collected;
        /// its periodic request decides how often.
        /// </summary>
        public bool Subscribe(Guid appId, Type pluginType, List<Type> datatypeTypes)
        {
            var getSubscriber = _GetContract.MakeGenericMethod(pluginType);
            var subscribed = _Platform.Subscribe(appId, datatypeTypes, items =>
            {
                try
                {
                    (getSubscriber.Invoke(CommandRouter, null) as IDtpCallback)?.ReceiveSubscriptionData(items);
                }
                catch (Exception e)
                {
                    _Logger.Error($"Subscription data of {appId} could not be handed to {pluginType.Name}", e);
                }
            });
            _Logger.Info($"{pluginType.Name} subscribed as {appId} to {string.Join(", ", datatypeTypes.ConvertAll(type => type.Name))}: {subscribed}");
            return subscribed;
        }

        public bool Unsubscribe(Guid appId, List<Type> datatypeTypes)
        {
            return _Platform.Unsubscribe(appId, datatypeTypes);
        }

        private bool Request(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs, bool forAnalytics)
        {
            var requested = _Platform.RequestPeriodic(appId, datatypeTypes, requestDuration, intervalInSecs, forAnalytics);
            _Logger.Info($"Periodic request of {appId} for {string.Join(", ", datatypeTypes.ConvertAll(type => type.Name))} over {requestDuration} (analytics: {forAnalytics}): {requested}");
            return requested;
        }

        private static List<StampedDatatypeItem> Unknown(Type datatype)
        {
            _Logger.Warn($"The data platform does not know {datatype.Name}");
            return new List<StampedDatatypeItem>();
        }
    }
}
