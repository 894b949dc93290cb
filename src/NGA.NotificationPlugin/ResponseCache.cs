/*
 * Buffers the user actions and operation results meant for each plugin, both in memory per plugin
 * id and in storage, until the plugin accepts them. Each add enqueues the item, persists it, and
 * then tries to deliver the queues of every plugin id. For each plugin, operation results are
 * delivered before user actions. An item leaves its queue and storage only after the plugin call
 * for it succeeds. The first failure stops that queue, so the item stays at the head for the next
 * run. RestoreFromStorageAsync refills the queues from storage and runs them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Common;

namespace NGA.NotificationPlugin
{
    internal class ResponseCache : IResponseCache
    {
        private ILog Log { get; }
        /// <summary>
        /// Returns the response plugin for an id, or null when it is not available. In that case
        /// the plugin's queues are kept untouched.
        /// </summary>
        private Func<Guid, INotificationResponse?> GetPluginFunc { get; }
        private IOperationResultStorage OperationResultStorage { get; }
        private IUserActionStorage UserActionStorage { get; }

        /// <summary>
        /// Holds the pending responses per plugin id. Entries are created on first use and never
        /// removed, even once emptied.
        /// </summary>
        private Dictionary<Guid, ResponseQueues> QueuesByPluginId { get; } = new();

        public ResponseCache(ILog log,
            Func<Guid, INotificationResponse?> getPluginFunc,
            IOperationResultStorage operationResultStorage,
            IUserActionStorage userActionStorage)
        {
            Log = log;
            GetPluginFunc = getPluginFunc;
            OperationResultStorage = operationResultStorage;
            UserActionStorage = userActionStorage;
        }

        public async Task AddUserActionAsync(Guid pluginId, UserAction userAction)
        {
            Log.Info($"{nameof(ResponseCache)}.{nameof(AddUserActionAsync)} {pluginId}, {userAction.Guid}");

            // The item is queued in memory before it is persisted. Every plugin's queues then run,
            // not only this one's, so earlier items that are still waiting also get another
            // attempt.
            AddUserActionToQueue(pluginId, userAction);
            await UserActionStorage.AddAsync(pluginId, userAction.Guid, userAction);
            await RunQueuesForAllPluginIdsAsync();
        }

        public async Task AddOperationResultAsync(Guid pluginId, OperationResult operationResult)
        {
            Log.Info($"{nameof(ResponseCache)}.{nameof(AddOperationResultAsync)} {pluginId}, {operationResult.Guid}");

            AddOperationResultToQueue(pluginId, operationResult);
            await OperationResultStorage.AddAsync(pluginId, operationResult.Guid, operationResult);
            await RunQueuesForAllPluginIdsAsync();
        }

        /// <summary>
        /// Plugins are visited one after another, so a slow plugin call delays delivery to the
        /// plugins that follow it.
        /// </summary>
        public async Task RunQueuesForAllPluginIdsAsync()
        {
            Log.Info($"{nameof(ResponseCache)}.{nameof(RunQueuesForAllPluginIdsAsync)} started");

            foreach (var (pluginId, queues) in QueuesByPluginId)
            {
                await RunQueuesForPluginIdAsync(pluginId, queues);
            }
        }

        public async Task RestoreFromStorageAsync()
        {
            Log.Info($"{nameof(ResponseCache)}.{nameof(RestoreFromStorageAsync)} started");

            // Storage keys are strings turned into Guids, and a malformed key makes the Guid
            // constructor throw FormatException. Stored items are appended to whatever the queues
            // already hold.
            foreach (var (pluginId, userActions) in await UserActionStorage.GetAllAsync())
            {
                var id = new Guid(pluginId);
                foreach (var userAction in userActions)
                {
                    AddUserActionToQueue(id, userAction);
                }
            }

            foreach (var (pluginId, results) in await OperationResultStorage.GetAllAsync())
            {
                var id = new Guid(pluginId);
                foreach (var result in results)
                {
                    AddOperationResultToQueue(id, result);
                }
            }

            await RunQueuesForAllPluginIdsAsync();
        }

        private void AddUserActionToQueue(Guid pluginId, UserAction userAction)
        {
            Log.Info($"{nameof(ResponseCache)}.{nameof(AddUserActionToQueue)} started");

            if (!QueuesByPluginId.ContainsKey(pluginId))
            {
                QueuesByPluginId.Add(pluginId, new ResponseQueues());
            }
            QueuesByPluginId[pluginId].UserActions.Enqueue(userAction);
        }

        private void AddOperationResultToQueue(Guid pluginId, OperationResult operationResult)
        {
            Log.Info($"{nameof(ResponseCache)}.{nameof(AddOperationResultToQueue)} started");

            if (!QueuesByPluginId.ContainsKey(pluginId))
            {
                QueuesByPluginId.Add(pluginId, new ResponseQueues());
            }
            QueuesByPluginId[pluginId].OperationResults.Enqueue(operationResult);
        }

        private async Task RunQueuesForPluginIdAsync(Guid pluginId, ResponseQueues queues)
        {
            Log.Info($"{nameof(ResponseCache)}.{nameof(RunQueuesForPluginIdAsync)} started");

            // Nothing is sent while the plugin cannot be found, and the items wait for a later
            // run.
            var response = GetPluginFunc(pluginId);
            if (response == null)
            {
                return;
            }

            // Results go before actions. A failure in one queue does not stop the other queue from
            // being tried.
            await ForwardOperationResultsAsync(pluginId, queues.OperationResults, response);
            await ForwardUserActionsAsync(pluginId, queues.UserActions, response);
        }

        private async Task ForwardUserActionsAsync(Guid pluginId, Queue<UserAction> actionQ,
            INotificationResponse response)
        {
            Log.Info($"{nameof(ResponseCache)}.{nameof(ForwardUserActionsAsync)} started");

            while (actionQ.Count > 0)
            {
                try
                {
                    // Peek, then deliver, then dequeue. If the plugin call throws, the action
                    // remains at the head and the break ends this pass, so the next run retries it
                    // first and order is kept.
                    var action = actionQ.Peek();
                    await response.NotificationActivated(action, CancellationToken.None);
                    actionQ.Dequeue();

                    // The stored copy is deleted only after the action has left the in-memory
                    // queue.
                    await UserActionStorage.RemoveAsync(pluginId, action.Guid);

                    Log.Trace($"{nameof(ResponseCache)}.{nameof(ForwardUserActionsAsync)}: {action.NotificationId}");
                }
                catch (Exception ex)
                {
                    var msg = $"{nameof(ResponseCache)}.{nameof(ForwardUserActionsAsync)} failed: {ex.Message}";
                    Log.Error(ex, msg);
                    break;
                }
            }
        }

        private async Task ForwardOperationResultsAsync(Guid pluginId, Queue<OperationResult> resultQ,
            INotificationResponse response)
        {
            Log.Info($"{nameof(ResponseCache)}.{nameof(ForwardOperationResultsAsync)} started");

            while (resultQ.Count > 0)
            {
                try
                {
                    // Follows the same peek, deliver and dequeue order as user actions. A failed
                    // acknowledgement stays queued and blocks the results behind it until a later
                    // run succeeds.
                    var result = resultQ.Peek();
                    await response.NotificationOperationAcknowledged(result, CancellationToken.None);
                    resultQ.Dequeue();

                    await OperationResultStorage.RemoveAsync(pluginId, result.Guid);

                    Log.Trace($"{nameof(ResponseCache)}.{nameof(ForwardOperationResultsAsync)}: {result.NotificationId}");
                }
                catch (Exception ex)
                {
                    var msg = $"{nameof(ResponseCache)}.{nameof(ForwardOperationResultsAsync)} failed: {ex.Message}";
                    Log.Error(ex, msg);
                    break;
                }
            }
        }
    }
}
