/*
 * Keeps one OperationQueue per sid and routes new operations into them. An operation is either
 * broadcast to every sid or sent to one sid, and in both cases it is skipped for any sid whose
 * latest response for that notification is ActivatedHistory. AddNewOperationQueue must create a
 * sid's queue before it can receive operations or be fetched.
 */
using System;
using System.Collections.Generic;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Common;

namespace NGA.NotificationPlugin
{
    internal class OperationQueueBySid : IOperationQueueBySid
    {
        private ILog Log { get; }
        private ILatestResponseTypeByNotificationIdBySid LatestResponseTypeByNotificationIdBySid { get; }

        /// <summary>
        /// The key is the sid; a queue exists only between AddNewOperationQueue and
        /// RemoveOperationQueue.
        /// </summary>
        private Dictionary<string, OperationQueue> Dict { get; } = new Dictionary<string, OperationQueue>();

        public OperationQueueBySid(ILog log, ILatestResponseTypeByNotificationIdBySid latestResponseTypeByNotificationIdBySid)
        {
            Log = log;
            LatestResponseTypeByNotificationIdBySid = latestResponseTypeByNotificationIdBySid;
        }

        /// <summary>
        /// Removing a sid that has no queue does nothing.
        /// </summary>
        public void RemoveOperationQueue(string sid)
        {
            Log.Info($"{nameof(OperationQueueBySid)}.{nameof(RemoveOperationQueue)} {sid}");

            if (Dict.ContainsKey(sid))
            {
                Dict.Remove(sid);
            }
        }

        public void AddToAllOperationQueues(INotificationOperation notificationOperation)
        {
            Log.Info($"{nameof(OperationQueueBySid)}.{nameof(AddToAllOperationQueues)} {notificationOperation.NotificationParameters.NotificationId}, {notificationOperation.NotificationSourceType}");

            // The operation is enqueued by reference into every queue that qualifies, so all those
            // sids share the same object.
            foreach (var (key, value) in Dict)
            {
                if (!IsUserActivated(key, notificationOperation.NotificationParameters.NotificationId))
                {
                    value.Add(notificationOperation);
                }
            }
        }

        /// <summary>
        /// Returns false either when the sid already activated this notification or when it has no
        /// queue. The activation check runs first, and true means the operation was enqueued.
        /// </summary>
        public bool AddToOperationQueueBySid(string sid, INotificationOperation notificationOperation)
        {
            Log.Info($"{nameof(OperationQueueBySid)}.{nameof(AddToOperationQueueBySid)} {sid}, {notificationOperation.NotificationParameters.NotificationId}, {notificationOperation.NotificationSourceType}");

            if (IsUserActivated(sid, notificationOperation.NotificationParameters.NotificationId))
            {
                return false;
            }

            if (!Contains(sid))
            {
                return false;
            }

            Dict[sid].Add(notificationOperation);
            return true;
        }

        /// <summary>
        /// Throws InvalidOperationException when the sid has no queue, so callers check Contains
        /// first when that case is expected.
        /// </summary>
        public OperationQueue GetOperationQueue(string sid)
        {
            Log.Info($"{nameof(OperationQueueBySid)}.{nameof(GetOperationQueue)} {sid}");

            if (!Contains(sid))
            {
                throw new InvalidOperationException($"{nameof(OperationQueue)} not found for sessionId");
            }

            return Dict[sid];
        }

        public bool Contains(string sid)
        {
            var result = Dict.ContainsKey(sid);
            Log.Trace($"{nameof(OperationQueueBySid)}.{nameof(Contains)}, {sid}, {result}");
            return result;
        }

        public int UserCount => Dict.Count;

        /// <summary>
        /// Throws on a duplicate sid, so each sid has at most one queue. The new queue logs through
        /// the same Log.
        /// </summary>
        public void AddNewOperationQueue(string sid)
        {
            Log.Info($"{nameof(OperationQueueBySid)}.{nameof(AddNewOperationQueue)} {sid}");

            if (Dict.ContainsKey(sid))
            {
                throw new InvalidOperationException($"{nameof(OperationQueue)} already exists");
            }

            Dict.Add(sid, new OperationQueue(Log));
        }

        /// <summary>
        /// Only ActivatedHistory counts as activated; any other stored value, or no value at all,
        /// lets operations through.
        /// </summary>
        private bool IsUserActivated(string sid, Guid notificationId)
        {
            var latestResponseType = LatestResponseTypeByNotificationIdBySid.GetLatestResponseType(sid, notificationId);
            return latestResponseType == LatestResponseType.ActivatedHistory;
        }
    }
}
