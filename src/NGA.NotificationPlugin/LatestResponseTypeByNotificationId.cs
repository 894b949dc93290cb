using Torritix.Client.Framework.Common;
using NGA.Manager.Interfaces;
using System;
using System.Collections.Generic;

namespace NGA.NotificationPlugin
{
    /// <summary>
    /// This class for querying user's click or close action on notification
    /// </summary>
    internal class LatestResponseTypeByNotificationId : ILatestResponseTypeByNotificationId
    {
        /// <summary>
        /// log for write log
        /// </summary>
        private ILog Log { get; }

        /// <summary>
        /// key is NotificationId
        /// </summary>
        private Dictionary<Guid, LatestResponseType> Dict { get; set; } = new Dictionary<Guid, LatestResponseType>();

        /// <summary>
        /// This constructor for initial object
        /// </summary>
        /// <param name="log">log for write log</param>
        public LatestResponseTypeByNotificationId(ILog log)
        {
            Log = log;
        }

        /// <summary>
        /// Add membership for specific NotificationId or update for existing membership (user click or close operation)
        /// </summary>
        /// <param name="notificationId">notificationId</param>
        /// <param name="latestResponseType">user click or close operation</param>
        /// <returns>Whether specific NotificationId already existing</returns>
        public bool AddOrUpdate(Guid notificationId, LatestResponseType latestResponseType)
        {
            // The return value tells the caller whether storage needs an update or an add, so it
            // must reflect the state before this call.
            if (Contains(notificationId))
            {
                Update(notificationId, latestResponseType);
                return true;
            }
            else
            {
                // Add throws on a duplicate key; the Contains check above is what keeps this path
                // from meeting an existing notification id.
                Add(notificationId, latestResponseType);
                return false;
            }
        }

        /// <summary>
        /// Remove membership for specific NotificationId
        /// </summary>
        /// <param name="notificationId">notificationId is unique</param>
        public void Remove(Guid notificationId)
        {
            Log.Info($"{nameof(LatestResponseTypeByNotificationId)}.{nameof(Remove)} {notificationId}");

            // Removing an unknown notification id is a no-op rather than an error, so forgetting a
            // notice for a user who never answered it is allowed.
            if (!Contains(notificationId))
            {
                return;
            }

            Dict.Remove(notificationId);
        }

        /// <summary>
        /// Get user operation type for specific NotificationId
        /// </summary>
        /// <param name="notificationId">Indicate notificationId</param>
        /// <returns>user operation type </returns>
        public LatestResponseType? GetLatestResponseType(Guid notificationId)
        {
            Log.Info($"{nameof(LatestResponseTypeByNotificationId)}.{nameof(GetLatestResponseType)} {notificationId}");

            // Null means this user never clicked or closed the notice; callers treat that as the
            // starting state for transition checks.
            if (!Dict.ContainsKey(notificationId))
            {
                return null;
            }

            return Dict[notificationId];
        }

        /// <summary>
        /// Restore membership from storage
        /// </summary>
        /// <param name="dictionary">key is NotificationId</param>
        public void RestoreFromStorage(Dictionary<Guid, LatestResponseType> dictionary)
        {
            Log.Info($"{nameof(LatestResponseTypeByNotificationId)}.{nameof(RestoreFromStorage)}");
            // The incoming dictionary is copied, so later changes here do not alter the caller's
            // dictionary and the reverse. A null argument makes this constructor throw.
            Dict = new Dictionary<Guid, LatestResponseType>(dictionary);
        }

        /// <summary>
        /// Update membership for specific NotificationId (user click or close operation)
        /// </summary>
        /// <param name="notificationId">notificationId</param>
        /// <param name="latestResponseType">user click or close operation</param>
        private void Update(Guid notificationId, LatestResponseType latestResponseType)
        {
            Log.Info($"{nameof(LatestResponseTypeByNotificationId)}.{nameof(Update)}, {notificationId}, {latestResponseType}");
            // The indexer overwrites the stored value; no transition check happens at this level,
            // it is done by the per-sid owner before calling in.
            Dict[notificationId] = latestResponseType;
        }

        /// <summary>
        /// Add membership for specific NotificationId (user click or close operation)
        /// </summary>
        /// <param name="notificationId">notificationId</param>
        /// <param name="latestResponseType">user click or close operation</param>
        private void Add(Guid notificationId, LatestResponseType latestResponseType)
        {
            Log.Info($"{nameof(LatestResponseTypeByNotificationId)}.{nameof(Add)}, {notificationId}, {latestResponseType}");
            Dict.Add(notificationId, latestResponseType);
        }

        /// <summary>
        /// Query membership contain specific NotificationId
        /// </summary>
        /// <param name="notificationId">NotificationId to query</param>
        /// <returns>is existing</returns>
        private bool Contains(Guid notificationId)
        {
            var isContain = Dict.ContainsKey(notificationId);
            // Logged at trace level because this runs on every add or update.
            Log.Trace($"{nameof(LatestResponseTypeByNotificationId)}.{nameof(Contains)} {isContain}");
            return isContain;
        }
    }
}
